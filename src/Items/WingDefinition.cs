/*
 * Immutable descriptions of wing items: each WingDefinition carries identifiers, localization
 * tokens, crafting and durability numbers, a recipe of WingIngredient entries, and per-quality
 * stamina multipliers. The multipliers are private and reachable only through
 * PoweredStaminaMultiplier, which maps any quality onto a valid index.
 */
namespace WingsOfTheForgottenGods.Items
{
    internal readonly struct WingIngredient
    {
        internal readonly string Prefab;
        internal readonly int Amount;
        /// <summary>
        /// Extra amount of this ingredient needed for each upgrade level beyond the base craft.
        /// </summary>
        internal readonly int AmountPerLevel;

        internal WingIngredient(string prefab, int amount, int amountPerLevel)
        {
            Prefab = prefab;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
        }
    }

    internal sealed class WingDefinition
    {
        internal readonly string Id;
        internal readonly string ItemPrefab;
        internal readonly string VisualPrefab;
        internal readonly string DisplayNameToken;
        internal readonly string DescriptionToken;
        internal readonly string StatusNameToken;
        internal readonly string StatusDescriptionToken;
        internal readonly string IconAsset;
        internal readonly WingAbilityKind AbilityKind;
        internal readonly WingCraftingStation CraftingStation;
        internal readonly int MaxQuality;
        internal readonly float Weight;
        internal readonly float BaseDurability;
        internal readonly float DurabilityPerLevel;
        internal readonly float BaseArmor;
        internal readonly float ArmorPerLevel;
        /// <summary>
        /// One entry per quality level, starting at quality 1.
        /// </summary>
        private readonly float[] _poweredStaminaMultipliers;
        internal readonly WingIngredient[] Recipe;

        internal WingDefinition(
            string id,
            string itemPrefab,
            string visualPrefab,
            string displayNameToken,
            string descriptionToken,
            string statusNameToken,
            string statusDescriptionToken,
            string iconAsset,
            WingAbilityKind abilityKind,
            WingCraftingStation craftingStation,
            int maxQuality,
            float weight,
            float baseDurability,
            float durabilityPerLevel,
            float baseArmor,
            float armorPerLevel,
            float[] poweredStaminaMultipliers,
            params WingIngredient[] recipe)
        {
            Id = id;
            ItemPrefab = itemPrefab;
            VisualPrefab = visualPrefab;
            DisplayNameToken = displayNameToken;
            DescriptionToken = descriptionToken;
            StatusNameToken = statusNameToken;
            StatusDescriptionToken = statusDescriptionToken;
            IconAsset = iconAsset;
            AbilityKind = abilityKind;
            CraftingStation = craftingStation;
            MaxQuality = maxQuality;
            Weight = weight;
            BaseDurability = baseDurability;
            DurabilityPerLevel = durabilityPerLevel;
            BaseArmor = baseArmor;
            ArmorPerLevel = armorPerLevel;
            _poweredStaminaMultipliers = poweredStaminaMultipliers;
            Recipe = recipe;
        }

        /// <summary>
        /// Quality is 1-based and clamped to the array, so quality 0 reads the first entry and
        /// quality 6 with four entries reads the last. A null or empty array gives 1, meaning no
        /// change.
        /// </summary>
        internal float PoweredStaminaMultiplier(int quality)
        {
            if (_poweredStaminaMultipliers == null || _poweredStaminaMultipliers.Length == 0) return 1f;
            var index = quality - 1;
            if (index < 0) index = 0;
            if (index >= _poweredStaminaMultipliers.Length) index = _poweredStaminaMultipliers.Length - 1;
            return _poweredStaminaMultipliers[index];
        }
    }
}
