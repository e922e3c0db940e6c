/*
 * Shields players with the CrimsonTar ability from tar in three ways. A prefix on
 * SEMan.Internal_AddStatusEffect refuses the tared effect. A prefix on
 * Character.ApplyLiquidResistance skips that method while tar is higher than water.
 * RemoveExistingTar strips a tared effect the player already has.
 */
using HarmonyLib;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.CrimsonTar
{
    internal static class CrimsonTarImmunity
    {
        internal static bool Blocks(Character character, int statusEffectHash)
        {
            return statusEffectHash == SEMan.s_statusEffectTared &&
                character is Player player &&
                WingFlightRuntime.HasAbility(player, WingAbilityKind.CrimsonTar);
        }

        /// <summary>
        /// Equal levels do not count. With tar 0.5 and water 0.5 this returns false, so the normal
        /// resistance logic still runs.
        /// </summary>
        internal static bool IgnoresTarResistance(Character character, float tarLevel, float waterLevel)
        {
            return tarLevel > waterLevel &&
                character is Player player &&
                WingFlightRuntime.HasAbility(player, WingAbilityKind.CrimsonTar);
        }

        internal static void RemoveExistingTar(Character character)
        {
            if (character is Player player && WingFlightRuntime.HasAbility(player, WingAbilityKind.CrimsonTar))
                player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectTared, true);
        }
    }

    [HarmonyPatch(typeof(SEMan), nameof(SEMan.Internal_AddStatusEffect), typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short))]
    internal static class CrimsonTarStatusPatch
    {
        private static bool Prefix(int nameHash, Character ___m_character, ref StatusEffect __result)
        {
            if (!CrimsonTarImmunity.Blocks(___m_character, nameHash))
                return true;

            // Returning false skips the original method, so the caller receives null instead of a
            // new tared effect.
            __result = null;
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyLiquidResistance))]
    internal static class CrimsonTarResistancePatch
    {
        private static bool Prefix(Character __instance, float ___m_tarLevel, float ___m_waterLevel)
        {
            // The prefix's result is inverted, so returning false skips ApplyLiquidResistance for
            // CrimsonTar players standing in tar.
            return !CrimsonTarImmunity.IgnoresTarResistance(__instance, ___m_tarLevel, ___m_waterLevel);
        }
    }
}
