/*
 * Adjusts flight for the Hraesvelgr wings, whose speed and lift gain a bonus that grows as the
 * horizontal heading follows the world wind. Each public method first checks the wing's ability
 * kind. For other wings it returns the base value or zero, or does nothing, so callers can run it
 * for any wing. TailwindFactor turns heading and wind into a 0 to 1 factor shared by the speed
 * ceiling, powered acceleration and the unpowered push in glide and climb. SE_HraesvelgrWings cuts
 * attack stamina while the aerial combat discount applies.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.Hraesvelgr
{
    internal static class HraesvelgrWindFlight
    {
        private const float MaximumSpeedMultiplier = 1.15f;
        private const float MaximumTailwindBonus = 0.25f;
        private const float CalmWindIntensity = 0.25f;
        private const float TailwindAcceleration = 4.5f;
        private const float TakeoffSpeedMultiplier = 1.2f;
        private const float ClimbSpeedMultiplier = 1.15f;

        internal static float MaximumSpeed(WingDefinition definition, Player player, Vector3 velocity, float baseMaximum)
        {
            if (!IsHraesvelgr(definition))
            {
                return baseMaximum;
            }

            float tailwind = TailwindFactor(player, velocity);
            // For a base of 20 the ceiling is 23 with no tailwind and 28.75 at a full factor of 1.
            return baseMaximum * MaximumSpeedMultiplier * (1f + (MaximumTailwindBonus * tailwind));
        }

        internal static float PoweredAcceleration(WingDefinition definition, Player player, Vector3 velocity)
        {
            // Zero for other wings, so adding it to acceleration leaves them unchanged.
            return IsHraesvelgr(definition) ? TailwindAcceleration * TailwindFactor(player, velocity) : 0f;
        }

        internal static float TakeoffVelocity(WingDefinition definition, float baseVelocity)
        {
            return IsHraesvelgr(definition) ? baseVelocity * TakeoffSpeedMultiplier : baseVelocity;
        }

        internal static float ClimbSpeed(WingDefinition definition, float baseSpeed)
        {
            return IsHraesvelgr(definition) ? baseSpeed * ClimbSpeedMultiplier : baseSpeed;
        }

        internal static void ApplyUnpoweredTailwind(WingDefinition definition, Player player, WingFlightState state, ref Vector3 velocity, float dt, float baseMaximum)
        {
            if (!IsHraesvelgr(definition) || player == null || dt <= 0f || (state != WingFlightState.Glide && state != WingFlightState.Climb))
            {
                return;
            }

            // Only horizontal speed is changed. When the player is nearly still, the facing
            // direction gives the heading; the speed is still the player's own.
            Vector3 horizontal = Vector3.ProjectOnPlane(velocity, Vector3.up);
            if (horizontal.sqrMagnitude < 0.01f)
            {
                horizontal = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up);
            }

            if (horizontal.sqrMagnitude < 0.01f)
            {
                return;
            }

            float tailwind = TailwindFactor(player, horizontal);
            if (tailwind <= 0f)
            {
                return;
            }

            float current = Vector3.ProjectOnPlane(velocity, Vector3.up).magnitude;
            float ceiling = MaximumSpeed(definition, player, horizontal, baseMaximum);
            // Speed grows by TailwindAcceleration times the factor per second, but not past the
            // ceiling. Max keeps a player already above the ceiling from being slowed. Current
            // speed 10, factor 0.5 and dt 0.02 give 10.045.
            float target = Mathf.Min(ceiling, current + (TailwindAcceleration * tailwind * dt));
            horizontal = horizontal.normalized * Mathf.Max(current, target);
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;
        }

        private static float TailwindFactor(Player player, Vector3 velocity)
        {
            if (player == null || EnvMan.instance == null)
            {
                return 0f;
            }

            Vector3 horizontal = Vector3.ProjectOnPlane(velocity, Vector3.up);
            if (horizontal.sqrMagnitude < 0.01f)
            {
                horizontal = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up);
            }

            Vector3 wind = Vector3.ProjectOnPlane(EnvMan.instance.GetWindDir(), Vector3.up);
            if (horizontal.sqrMagnitude < 0.01f || wind.sqrMagnitude < 0.01f)
            {
                return 0f;
            }

            float alignment = Mathf.Clamp01(Vector3.Dot(horizontal.normalized, wind.normalized));
            // Alignments of 0.15 or less count as no tailwind, and the value rises to 1 for a
            // heading straight downwind; 0.575 maps to 0.5.
            float alignedEnough = Mathf.InverseLerp(0.15f, 1f, alignment);
            // Calm wind still gives a quarter of the effect: intensity 0 maps to 0.25, 0.5 to
            // 0.625 and 1 to 1. Alignment 0.575 with intensity 0.5 yields 0.5 × 0.625 = 0.3125.
            float intensity = Mathf.Lerp(CalmWindIntensity, 1f, Mathf.Clamp01(EnvMan.instance.GetWindIntensity()));
            return alignedEnough * intensity;
        }

        private static bool IsHraesvelgr(WingDefinition definition)
        {
            return definition != null && definition.AbilityKind == WingAbilityKind.Hraesvelgr;
        }
    }

    internal sealed class SE_HraesvelgrWings : SE_WingEquipment
    {
        private const float AerialCombatCostMultiplier = 0.2f;

        protected override WingDefinition Definition => WingCatalog.Hraesvelgr;

        public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (m_character is Player player && WingFlightRuntime.HasAerialCombatDiscount(player))
            {
                // Attack stamina drops to a fifth, so 20 becomes 4.
                staminaUse *= AerialCombatCostMultiplier;
            }
        }
    }
}
