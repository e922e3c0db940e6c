/*
 * Stops BaseAI.FindEnemy from returning a player with the CrimsonTar ability when the searching
 * AI's prefab name equals GrowthPrefab. A postfix on FindEnemy checks the chosen target and clears
 * it if it matches.
 */
using HarmonyLib;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Abilities.CrimsonTar
{
    internal static class CrimsonTarAffinity
    {
        private const string GrowthPrefab = "BlobTar";

        internal static bool ShouldIgnore(BaseAI observer, Character target)
        {
            return observer != null &&
                target is Player player &&
                Utils.GetPrefabName(observer.gameObject) == GrowthPrefab &&
                WingFlightRuntime.HasAbility(player, WingAbilityKind.CrimsonTar);
        }
    }

    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.FindEnemy))]
    internal static class CrimsonTarFindEnemyPatch
    {
        private static void Postfix(BaseAI __instance, ref Character __result)
        {
            // Only this search's result is replaced. A null result means the search reports no
            // enemy at all, not the next-best target.
            if (CrimsonTarAffinity.ShouldIgnore(__instance, __result))
                __result = null;
        }
    }
}
