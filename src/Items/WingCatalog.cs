/*
 * Holds the three wing item definitions as fixed data and finds one by item prefab name or by that
 * name's stable hash. All yields them in a fixed order, so when several match, the lookups return
 * the first.
 */
using System.Collections.Generic;

namespace WingsOfTheForgottenGods.Items
{
    internal static class WingCatalog
    {
        /// <summary>
        /// Arguments after the ability and crafting station are max quality, weight, base
        /// durability, durability per level, base armor, armor per level, powered stamina
        /// multipliers per quality, then recipe ingredients as prefab, base amount and amount per
        /// level. Only this entry's multipliers drop with quality, from 0.9 at quality 1 to 0.5 at
        /// quality 4.
        /// </summary>
        internal static readonly WingDefinition Hraesvelgr = new WingDefinition(
            "hraesvelgr",
            "HraesvelgrWings_Item",
            "hraesvelgr_wings_visual",
            "$item_hraesvelgr_wings",
            "$item_hraesvelgr_wings_desc",
            "$se_hraesvelgr_wings",
            "$se_hraesvelgr_wings_desc",
            "hraesvelgr_wings_icon",
            WingAbilityKind.Hraesvelgr,
            WingCraftingStation.Workbench,
            4,
            5f,
            300f,
            150f,
            1f,
            1f,
            new[] { 0.9f, 0.8f, 0.7f, 0.5f },
            new WingIngredient("Feathers", 30, 7),
            new WingIngredient("BoneFragments", 30, 7),
            new WingIngredient("WolfHairBundle", 20, 5),
            new WingIngredient("Resin", 10, 3));

        internal static readonly WingDefinition Tyr = new WingDefinition(
            "tyr",
            "TyrWings_Item",
            "blade_wings_visual",
            "$item_tyr_wings",
            "$item_tyr_wings_desc",
            "$se_tyr_wings",
            "$se_tyr_wings_desc",
            "blade_wings_icon",
            WingAbilityKind.Tyr,
            WingCraftingStation.Forge,
            4,
            10f,
            600f,
            200f,
            4f,
            2f,
            new[] { 1f, 1f, 1f, 1f },
            new WingIngredient("BlackMetal", 30, 8),
            new WingIngredient("LinenThread", 50, 12),
            new WingIngredient("Tar", 20, 5));

        internal static readonly WingDefinition Nidhogg = new WingDefinition(
            "crimson_tar",
            "CrimsonTarWings_Item",
            "crimson_tar_wings_visual",
            "$item_nidhogg_wings",
            "$item_nidhogg_wings_desc",
            "$se_nidhogg_wings",
            "$se_nidhogg_wings_desc",
            "crimson_tar_wings_icon",
            WingAbilityKind.Nidhogg,
            WingCraftingStation.Workbench,
            4,
            7f,
            500f,
            150f,
            3f,
            1f,
            new[] { 1f, 1f, 1f, 1f },
            new WingIngredient("Tar", 40, 10),
            new WingIngredient("GiantBloodSack", 30, 7),
            new WingIngredient("Eitr", 10, 2));

        internal static IEnumerable<WingDefinition> All
        {
            get
            {
                yield return Hraesvelgr;
                yield return Tyr;
                yield return Nidhogg;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on ItemPrefab; null or empty returns null without searching.
        /// </summary>
        internal static WingDefinition FindByItemPrefab(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;
            foreach (var definition in All)
                if (definition.ItemPrefab == prefabName) return definition;
            return null;
        }

        /// <summary>
        /// Hashes each prefab name on every call, with nothing cached; it returns null when no hash
        /// matches.
        /// </summary>
        internal static WingDefinition FindByItemHash(int itemHash)
        {
            foreach (var definition in All)
                if (definition.ItemPrefab.GetStableHashCode() == itemHash) return definition;
            return null;
        }
    }
}
