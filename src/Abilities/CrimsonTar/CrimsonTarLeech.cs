/*
 * Heals a CrimsonTar player for part of the melee damage they deal to enemies. While
 * Attack.DoMeleeAttack runs, a flag is set, and the wing effect stamps the hits it builds with a
 * marker. Around Character.ApplyDamage, a prefix records the victim's health for marked hits from
 * a qualifying attacker. The postfix then heals from the health actually lost, limited by a
 * per-player cooldown.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.CrimsonTar
{
    internal static class CrimsonTarLeech
    {
        /// <summary>
        /// Sentinel value stored in m_healthReturn to tag melee hits. BeforeDamage matches it
        /// within 0.001.
        /// </summary>
        private const float MeleeMarker = -8055.8057f;
        private const float HealFraction = 0.05f;
        private const float HealCap = 4f;
        private const float HealCooldown = 1f;
        /// <summary>
        /// Keyed by Player reference. Entries are only added or overwritten, never removed.
        /// </summary>
        private static readonly Dictionary<Player, float> LastHealTimes =
            new Dictionary<Player, float>();

        [ThreadStatic]
        private static bool _isBuildingMeleeHit;

        internal static bool IsBuildingMeleeHit => _isBuildingMeleeHit;

        internal static void MarkMeleeHit(ref HitData hit)
        {
            hit.m_healthReturn = MeleeMarker;
        }

        internal static void BeginMeleeHit()
        {
            _isBuildingMeleeHit = true;
        }

        internal static void EndMeleeHit()
        {
            _isBuildingMeleeHit = false;
        }

        internal static DamageState BeforeDamage(Character victim, HitData hit)
        {
            // The default state has a null Attacker, which makes AfterDamage return at once.
            if (victim == null || hit == null || Mathf.Abs(hit.m_healthReturn - MeleeMarker) > 0.001f)
                return default;

            Player attacker = hit.GetAttacker() as Player;
            if (attacker == null ||
                !WingFlightRuntime.HasAbility(attacker, WingAbilityKind.CrimsonTar) ||
                !BaseAI.IsEnemy(attacker, victim))
                return default;

            return new DamageState(attacker, victim.GetHealth());
        }

        internal static void AfterDamage(Character victim, DamageState state)
        {
            if (victim == null || state.Attacker == null)
                return;

            // Damage is the victim's drop in health, clamped to zero if health rose.
            float damageDone = Mathf.Max(0f, state.HealthBefore - victim.GetHealth());
            if (damageDone <= 0f)
                return;

            float now = Time.time;
            // Allows at most one heal per attacker per second. A hit inside that window heals
            // nothing and does not restart the timer.
            if (LastHealTimes.TryGetValue(state.Attacker, out float lastHealTime) &&
                now - lastHealTime < HealCooldown)
                return;

            LastHealTimes[state.Attacker] = now;
            // For example, a 50-damage hit heals min(4, 2.5) = 2.5. Any hit over 80 damage heals
            // the cap of 4.
            state.Attacker.Heal(Mathf.Min(HealCap, damageDone * HealFraction), true);
        }

        internal readonly struct DamageState
        {
            internal readonly Player Attacker;
            internal readonly float HealthBefore;

            internal DamageState(Player attacker, float healthBefore)
            {
                Attacker = attacker;
                HealthBefore = healthBefore;
            }
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack))]
    internal static class CrimsonTarMeleeScopePatch
    {
        private static void Prefix()
        {
            CrimsonTarLeech.BeginMeleeHit();
        }

        /// <summary>
        /// The finalizer runs even if DoMeleeAttack throws, so the flag is still cleared. The
        /// exception is passed on unchanged.
        /// </summary>
        private static Exception Finalizer(Exception __exception)
        {
            CrimsonTarLeech.EndMeleeHit();
            return __exception;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage), typeof(HitData), typeof(bool), typeof(bool), typeof(HitData.DamageModifier))]
    internal static class CrimsonTarLeechDamagePatch
    {
        private static void Prefix(Character __instance, HitData hit, out CrimsonTarLeech.DamageState __state)
        {
            __state = CrimsonTarLeech.BeforeDamage(__instance, hit);
        }

        private static void Postfix(Character __instance, CrimsonTarLeech.DamageState __state)
        {
            CrimsonTarLeech.AfterDamage(__instance, __state);
        }
    }
}
