/*
 * Folds a creature's body mass and collider size into one effective mass, and turns a mass and
 * distance into a push force. The capsule collider on the character or any of its children,
 * inactive ones included, is scaled to world units. Reaching a large or huge size threshold floors
 * the mass at 30 or 50.
 */
using UnityEngine;

namespace WingsOfTheForgottenGods.Abilities;

/// <summary>
/// Defines how creature size, the collider and body mass are folded into one
/// effective mass value.
/// </summary>
internal static class CreatureWeightRules
{
    private const float LargeRadius = 0.95f;
    private const float LargeHeight = 3.0f;
    private const float HugeRadius = 1.25f;
    private const float HugeHeight = 5.0f;

    internal static float EffectiveMass(Character character)
    {
        if (character == null)
        {
            // float.MaxValue lies above any finite mass limit.
            return float.MaxValue;
        }

        CapsuleCollider? collider = character.GetComponent<CapsuleCollider>() ?? character.GetComponentInChildren<CapsuleCollider>(true);
        float worldRadius = 0f;
        float worldHeight = 0f;
        if (collider != null)
        {
            Vector3 scale = collider.transform.lossyScale;
            // Abs keeps mirrored (negative) scales positive, and the wider horizontal axis sets
            // the radius.
            float horizontalScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            worldRadius = collider.radius * horizontalScale;
            // A capsule is never shorter than its diameter, so height is raised to at least twice
            // the radius.
            worldHeight = Mathf.Max(collider.height * Mathf.Abs(scale.y), worldRadius * 2f);
        }

        return EffectiveMass(character.GetMass(), worldRadius, worldHeight);
    }

    internal static float EffectiveMass(float bodyMass, float radius, float height)
    {
        float result = Mathf.Max(0f, bodyMass);
        if (radius >= HugeRadius || height >= HugeHeight)
        {
            // Example: body mass 12 with radius 1.3 meets the huge radius of 1.25 and returns 50.
            return Mathf.Max(result, 50f);
        }

        if (radius >= LargeRadius || height >= LargeHeight)
        {
            return Mathf.Max(result, 30f);
        }

        return result;
    }

    internal static float PushForceForDistance(float bodyMass, float distance)
    {
        if (bodyMass <= 0f || distance <= 0f)
        {
            return 0f;
        }

        const float gravity = 200f;
        // Example: mass 10 at distance 2 gives sqrt(200 * 2) = 20, so 10 * 20 / 2.5 = 80.
        return bodyMass * Mathf.Sqrt(gravity * distance) / 2.5f;
    }
}
