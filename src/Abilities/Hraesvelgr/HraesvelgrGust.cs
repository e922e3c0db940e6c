/*
 * Runs the Hraesvelgr wing's gust, a stamina-costed burst around the player that pushes nearby
 * enemies and staggers the light ones. TryActivate checks the cooldown and stamina and asks the
 * flight machine to start the ability animation. Only after that does it spend stamina, record the
 * cast time, play sound and visuals and hit each enemy in range. Cast times live in a static
 * per-player dictionary that GetCooldownRemaining reads and ResetCooldown clears. Radius, stagger
 * limit and push distance come from WingAbilityProgression and CreatureWeightRules.
 */
using System.Collections.Generic;
using UnityEngine;
using WingsOfTheForgottenGods.Audio;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Visuals;

namespace WingsOfTheForgottenGods.Abilities.Hraesvelgr
{
    internal static class HraesvelgrGust
    {
        /// <summary>
        /// Time.time of each player's last gust. An entry stays until ResetCooldown removes it, and
        /// nothing is written while cooldowns are disabled.
        /// </summary>
        private static readonly Dictionary<Player, float> LastGustTimes = new Dictionary<Player, float>();
        /// <summary>
        /// Baseline radius the effect prefab is sized for. The real hit radius comes from
        /// RadiusForQuality, so this only scales the visual.
        /// </summary>
        private const float Radius = 7f;
        private const float StaminaCost = 15f;
        private const float Cooldown = 10f;
        private const float AnimationDuration = 1.0166667f;
        private const string GustVisualPrefab = "hraesvelgr_gust_vfx";
        private const string GustAudioClip = "hraesvelgr_wingbeat";

        internal static float GetCooldownRemaining(Player player)
        {
            if (!WingFlightRuntime.AbilityCooldownsEnabled)
            {
                return 0f;
            }

            if (player == null || !LastGustTimes.TryGetValue(player, out float lastGust))
            {
                return 0f;
            }

            // Remaining seconds, floored at zero: a gust at time 100 leaves 6 at time 104 and 0
            // from time 110 on.
            return Mathf.Max(0f, Cooldown - (Time.time - lastGust));
        }

        internal static void ResetCooldown(Player player)
        {
            if (player != null)
            {
                LastGustTimes.Remove(player);
            }
        }

        internal static float StaggerMassLimitForQuality(int quality)
        {
            return WingAbilityProgression.HraesvelgrStaggerMassLimit(quality);
        }

        internal static float RadiusForQuality(int quality)
        {
            return WingAbilityProgression.HraesvelgrRadius(quality);
        }

        internal static bool TryActivate(Player player, WingDefinition definition, int quality, WingFlightMachine machine, WingVisualController visual)
        {
            if (player == null || definition == null || machine == null || visual == null || definition.AbilityKind != WingAbilityKind.Hraesvelgr)
            {
                return false;
            }

            float now = Time.time;
            if (GetCooldownRemaining(player) > 0f)
            {
                return false;
            }

            if (!player.HaveStamina(StaminaCost))
            {
                return false;
            }

            // Stamina is spent only after the machine accepts the attack, so a refused start costs
            // nothing.
            if (!machine.BeginAbilityAttack(player, visual, AnimationDuration))
            {
                return false;
            }

            player.UseStamina(StaminaCost);
            if (WingFlightRuntime.AbilityCooldownsEnabled)
            {
                LastGustTimes[player] = now;
            }
            visual.RequestFlightFlap();

            float radius = RadiusForQuality(quality);
            // Scales the prefab with the quality radius; a radius of 10.5 gives a scale of 1.5.
            float vfxScale = radius / Radius;
            float staggerMassLimit = StaggerMassLimitForQuality(quality);

            Vector3 origin = player.GetCenterPoint();
            WingAbilityAudio.PlayAt(GustAudioClip, origin, 0.85f, 3f, 30f, 0f, 1f);
            GameObject prefab = WingAssetBundle.LoadPrefab(GustVisualPrefab);
            if (prefab != null)
            {
                // Spawned just below the center point and destroyed after two seconds.
                GameObject effect = Object.Instantiate(prefab, origin - Vector3.up * 0.45f, Quaternion.identity);
                effect.transform.localScale = Vector3.one * vfxScale;
                Object.Destroy(effect, 2f);
            }

            List<Character> characters = Character.GetAllCharacters();
            for (int index = 0; index < characters.Count; index++)
            {
                Character candidate = characters[index];
                // Bosses are excluded both by the IsBoss check and by faction, and only characters
                // BaseAI counts as the player's enemies are hit.
                if (candidate == null || candidate == player || candidate.IsDead() || candidate.IsBoss() || candidate.m_faction == Character.Faction.Boss || !BaseAI.IsEnemy(player, candidate))
                {
                    continue;
                }

                Vector3 toCandidate = candidate.GetCenterPoint() - origin;
                float distance = toCandidate.magnitude;
                // Targets within 0.1 of the origin are skipped, which also keeps
                // toCandidate.normalized from working on a near-zero vector.
                if (distance <= 0.1f || distance > radius)
                {
                    continue;
                }

                float mass = CreatureWeightRules.EffectiveMass(candidate);
                float pushDistance = WingAbilityProgression.HraesvelgrPushDistance(mass);
                bool canStagger = mass <= staggerMassLimit;
                // A creature too heavy to stagger that gets no push distance would receive a hit
                // with no effect, so it is skipped.
                if (pushDistance <= 0f && !canStagger)
                {
                    continue;
                }

                // No damage amounts are set here: the hit carries the push force and cannot be
                // blocked or dodged.
                HitData hit = new HitData
                {
                    m_point = candidate.GetCenterPoint(),
                    m_dir = toCandidate.normalized,
                    m_pushForce = CreatureWeightRules.PushForceForDistance(candidate.GetMass(), pushDistance),
                    m_blockable = false,
                    m_dodgeable = false,
                    m_hitType = HitData.HitType.PlayerHit
                };
                hit.SetAttacker(player);
                candidate.Damage(hit);
                if (canStagger)
                {
                    candidate.Stagger(toCandidate.normalized);
                }

            }

            return true;
        }
    }
}
