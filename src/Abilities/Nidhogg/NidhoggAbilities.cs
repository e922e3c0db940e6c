/*
 * Harmony patches give a player who has the Nidhogg wing ability several effects: tar blob
 * creatures drop that player as a target, maximum eitr rises with wing quality, the tared status
 * effect and tar liquid resistance are skipped, and marked melee hits on enemies heal the
 * attacker. Leech healing is split around Character.ApplyDamage. The prefix records the victim's
 * health and the attacker's multiplier in a DamageState, and Harmony hands that state to the
 * postfix, which heals from the health actually lost. A hit counts as melee only when
 * HitData.m_healthReturn holds the sentinel value.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.Nidhogg
{
    internal static class NidhoggAffinity
    {
        private const string GrowthPrefab = "BlobTar";

        /// <summary>
        /// Returns true only when the observer's prefab name is exactly the tar blob and the target
        /// is a Player with the Nidhogg ability. A null observer or a non-player target returns
        /// false.
        /// </summary>
        internal static bool ShouldIgnore(BaseAI observer, Character target)
        {
            return observer != null && target is Player player
                // Observer and target both matter: hostility between two enemies is unchanged.
                && Utils.GetPrefabName(observer.gameObject) == GrowthPrefab
                && WingFlightRuntime.HasAbility(player, WingAbilityKind.Nidhogg);
        }
    }

    [HarmonyPatch(typeof(BaseAI), "FindEnemy")]
    internal static class NidhoggFindEnemyPatch
    {
        /// <summary>
        /// Runs after the game's own FindEnemy has chosen a target, so the postfix can only clear
        /// that choice and never pick a different one.
        /// </summary>
        private static void Postfix(BaseAI __instance, ref Character __result)
        {
            if (NidhoggAffinity.ShouldIgnore(__instance, __result))
            {
                // Deliberately return no target, not the nearest other acceptable target.
                __result = null;
            }
        }
    }

    internal static class NidhoggEitr
    {
        internal static float BonusForQuality(int quality)
        {
            return WingAbilityProgression.NidhoggEitrBonus(quality);
        }

        /// <summary>
        /// Returns 0 unless the equipped wing is exactly the Nidhogg catalog entry. A null item
        /// falls back to quality 1 for the bonus lookup.
        /// </summary>
        internal static float BonusFor(Player player)
        {
            if (!WingItemRegistry.IsEquipped(player, out WingDefinition definition, out ItemDrop.ItemData item)
                || definition != WingCatalog.Nidhogg)
            {
                return 0f;
            }
            return BonusForQuality(item?.m_quality ?? 1);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    internal static class NidhoggMaxEitrPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player __instance, ref float eitr)
        {
            // The bonus is added each time the food total is computed, so the higher eitr ceiling
            // lasts only while the wing is equipped.
            eitr += NidhoggEitr.BonusFor(__instance);
        }
    }

    internal static class NidhoggImmunity
    {
        /// <summary>
        /// Matches only the tared status hash; every other status effect passes through unchanged.
        /// </summary>
        internal static bool Blocks(Character character, int statusEffectHash)
        {
            return statusEffectHash == SEMan.s_statusEffectTared
                && character is Player player
                && WingFlightRuntime.HasAbility(player, WingAbilityKind.Nidhogg);
        }

        internal static bool IgnoresTarResistance(Character character, float tarLevel, float waterLevel)
        {
            // Applies only while the tar level is above the water level, so a player in
            // water-dominant liquid still gets the normal resistance handling.
            return tarLevel > waterLevel
                && character is Player player
                && WingFlightRuntime.HasAbility(player, WingAbilityKind.Nidhogg);
        }

        /// <summary>
        /// Clears a tared effect that is already on the player. The status prefix only stops new
        /// applications, so an existing effect would otherwise remain.
        /// </summary>
        internal static void RemoveExistingTar(Character character)
        {
            if (character is Player player && WingFlightRuntime.HasAbility(player, WingAbilityKind.Nidhogg))
            {
                player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectTared, true);
            }
        }
    }

    [HarmonyPatch(typeof(SEMan), "Internal_AddStatusEffect", typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short))]
    internal static class NidhoggStatusPatch
    {
        private static bool Prefix(int nameHash, Character ___m_character,
            ref StatusEffect __result)
        {
            // Returning false skips the original method entirely, and callers receive a null
            // StatusEffect instead of a new tar effect.
            if (NidhoggImmunity.Blocks(___m_character, nameHash))
            {
                __result = null;
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyLiquidResistance")]
    internal static class NidhoggResistancePatch
    {
        private static bool Prefix(Character __instance, float ___m_tarLevel, float ___m_waterLevel)
        {
            // Returns false to skip ApplyLiquidResistance for a Nidhogg player in tar-dominant
            // liquid; in every other case the original runs.
            return !NidhoggImmunity.IgnoresTarResistance(__instance, ___m_tarLevel, ___m_waterLevel);
        }
    }

    internal static class NidhoggLeech
    {
        /// <summary>
        /// Sentinel stored in HitData.m_healthReturn. BeforeDamage accepts a hit only when that
        /// field is within 0.001 of this value.
        /// </summary>
        private const float MeleeMarker = -8055.8057f;
        private const float BaseHealFraction = 0.05f;
        private const float BaseHealCap = 4f;
        private const float HealCooldown = 1f;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so a melee scope opened on one thread is
        /// invisible to another.
        /// </summary>
        [ThreadStatic]
        private static bool _isBuildingMeleeHit;
        /// <summary>
        /// Time.time of each attacker's last leech heal, keyed by Player reference and shared
        /// across all victims.
        /// </summary>
        private static readonly Dictionary<Player, float> LastHealTimes = new Dictionary<Player, float>();

        /// <summary>
        /// Carries the snapshot from the ApplyDamage prefix to its postfix. The default value has a
        /// null Attacker, which makes AfterDamage do nothing.
        /// </summary>
        internal readonly struct DamageState
        {
            internal readonly Player Attacker;
            internal readonly float HealthBefore;
            internal readonly float HealingMultiplier;

            internal DamageState(Player attacker, float healthBefore, float healingMultiplier)
            {
                Attacker = attacker;
                HealthBefore = healthBefore;
                HealingMultiplier = healingMultiplier;
            }
        }

        internal static float HealingMultiplierForQuality(int quality)
        {
            return WingAbilityProgression.NidhoggHealingMultiplier(quality);
        }

        internal static bool IsBuildingMeleeHit => _isBuildingMeleeHit;

        internal static void MarkMeleeHit(ref HitData hit)
        {
            hit.m_healthReturn = MeleeMarker;
        }

        /// <summary>
        /// Opened by the DoMeleeAttack prefix and closed by its finalizer, so the flag is true only
        /// while a melee attack runs.
        /// </summary>
        internal static void BeginMeleeHit()
        {
            _isBuildingMeleeHit = true;
        }

        internal static void EndMeleeHit()
        {
            _isBuildingMeleeHit = false;
        }

        /// <summary>
        /// Rejects null inputs, unmarked hits, non-player attackers, attackers without an equipped
        /// Nidhogg wing, and victims that are not enemies. Otherwise it records the victim's health
        /// before damage lands.
        /// </summary>
        internal static DamageState BeforeDamage(Character victim, HitData hit)
        {
            if (victim == null || hit == null || Mathf.Abs(hit.m_healthReturn - MeleeMarker) > 0.001f)
            {
                return default;
            }

            Player attacker = hit.GetAttacker() as Player;
            if (attacker == null || !WingItemRegistry.IsEquipped(attacker, out WingDefinition definition, out ItemDrop.ItemData item)
                || definition.AbilityKind != WingAbilityKind.Nidhogg || !BaseAI.IsEnemy(attacker, victim))
            {
                return default;
            }
            int quality = item?.m_quality ?? 1;
            return new DamageState(attacker, victim.GetHealth(), HealingMultiplierForQuality(quality));
        }

        internal static void AfterDamage(Character victim, DamageState state)
        {
            if (victim == null || state.Attacker == null)
            {
                return;
            }
            // Damage is measured against the snapshot, so a blocked or zero hit heals nothing. If
            // the victim gained health during the call, the result is clamped to 0.
            float applied = Mathf.Max(0f, state.HealthBefore - victim.GetHealth());
            if (applied <= 0f)
            {
                return;
            }
            float time = Time.time;
            // A second qualifying hit less than 1 second after the last heal is ignored, even on a
            // different victim. The time is written only when a heal actually happens.
            if (LastHealTimes.TryGetValue(state.Attacker, out float last) && time - last < HealCooldown)
            {
                return;
            }
            LastHealTimes[state.Attacker] = time;
            float healingMultiplier = state.HealingMultiplier;
            // The heal is 5% of the damage dealt, capped at 4, and both figures are scaled by the
            // quality multiplier. With multiplier 1.5, 40 damage heals min(6, 3) = 3, and 200
            // damage heals min(6, 15) = 6.
            state.Attacker.Heal(Mathf.Min(BaseHealCap * healingMultiplier, applied * BaseHealFraction * healingMultiplier), true);
        }
    }

    [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
    internal static class NidhoggMeleeScopePatch
    {
        private static void Prefix()
        {
            NidhoggLeech.BeginMeleeHit();
        }

        /// <summary>
        /// A finalizer runs whether DoMeleeAttack returns or throws, so the flag is always cleared.
        /// Returning the exception unchanged lets it propagate.
        /// </summary>
        private static System.Exception Finalizer(System.Exception __exception)
        {
            NidhoggLeech.EndMeleeHit();
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyDamage", typeof(HitData), typeof(bool), typeof(bool),
        typeof(HitData.DamageModifier))]
    internal static class NidhoggLeechDamagePatch
    {
        private static void Prefix(Character __instance, HitData hit, out NidhoggLeech.DamageState __state)
        {
            // Harmony passes this __state value to the postfix of the same ApplyDamage call.
            __state = NidhoggLeech.BeforeDamage(__instance, hit);
        }

        private static void Postfix(Character __instance, NidhoggLeech.DamageState __state)
        {
            NidhoggLeech.AfterDamage(__instance, __state);
        }
    }
}
