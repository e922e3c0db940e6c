/*
 * Registers every catalog wing with Jotunn as a craftable shoulder item cloned from the deer hide
 * cape, each with an equip status effect and a custom dropped-item visual, and answers whether a
 * player is wearing one. Register must run before the lookups, which read the inventory and
 * ObjectDB.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities;
using WingsOfTheForgottenGods.Abilities.Nidhogg;
using WingsOfTheForgottenGods.Core;

namespace WingsOfTheForgottenGods.Items
{
    internal static class WingItemRegistry
    {
        private static bool _registered;

        /// <summary>
        /// The flag is set only after every item has registered. If one throws, a later call starts
        /// over, including the status effect registration.
        /// </summary>
        internal static void Register()
        {
            if (_registered) return;
            NidhoggTentacles.RegisterStatusEffect();
            foreach (var definition in WingCatalog.All) RegisterItem(definition);
            _registered = true;
        }

        /// <summary>
        /// The status effect is built and added first so it can be set as the item's equip effect.
        /// The item is then cloned, its cape attachments stripped, its drop visual replaced and its
        /// shared data overwritten. A rejected item throws rather than being skipped.
        /// </summary>
        private static void RegisterItem(WingDefinition definition)
        {
            var icon = Assets.WingAssetBundle.LoadIcon(definition.IconAsset);
            var status = WingEquipmentStatusEffectFactory.Create(definition);
            status.name = "SE_Wings_" + definition.Id;
            status.m_name = definition.StatusNameToken;
            status.m_tooltip = definition.StatusDescriptionToken;
            status.m_icon = icon;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(status, false));

            var config = new ItemConfig
            {
                Name = definition.DisplayNameToken,
                Description = definition.DescriptionToken,
                CraftingStation = definition.CraftingStation == WingCraftingStation.Forge ? CraftingStations.Forge : CraftingStations.Workbench,
                MinStationLevel = 1,
                Amount = 1,
                Weight = definition.Weight
            };
            // Each ingredient gives a base amount plus an amount per upgrade level.
            foreach (var ingredient in definition.Recipe) config.AddRequirement(ingredient.Prefab, ingredient.Amount, ingredient.AmountPerLevel);
            var item = new CustomItem(definition.ItemPrefab, "CapeDeerHide", config);
            var prefab = item.ItemPrefab;
            RemoveVanillaCapeAttachments(prefab);
            ConfigureWorldDropVisual(prefab, definition);
            var sharedData = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            sharedData.m_name = definition.DisplayNameToken;
            sharedData.m_description = definition.DescriptionToken;
            // Sets the item type to Shoulder with no attach override, and makes durability
            // repairable with broken items kept, not destroyed.
            sharedData.m_itemType = ItemDrop.ItemData.ItemType.Shoulder;
            sharedData.m_attachOverride = ItemDrop.ItemData.ItemType.None;
            sharedData.m_weight = definition.Weight;
            sharedData.m_armor = definition.BaseArmor;
            sharedData.m_armorPerLevel = definition.ArmorPerLevel;
            sharedData.m_maxQuality = definition.MaxQuality;
            sharedData.m_useDurability = true;
            sharedData.m_maxDurability = definition.BaseDurability;
            sharedData.m_durabilityPerLevel = definition.DurabilityPerLevel;
            sharedData.m_destroyBroken = false;
            sharedData.m_canBeReparied = true;
            sharedData.m_equipStatusEffect = status;
            if (icon != null) sharedData.m_icons = new[] { icon };

            if (!ItemManager.Instance.AddItem(item)) throw new System.InvalidOperationException("Jotunn rejected item " + definition.ItemPrefab);
            ModLog.Info("Registered wing item " + definition.ItemPrefab);
        }

        internal static bool IsEquipped(Player player, out WingDefinition definition)
        {
            return IsEquipped(player, out definition, out _);
        }

        /// <summary>
        /// Returns the first equipped item whose drop prefab name matches a catalog entry; both
        /// outs stay null when none does.
        /// </summary>
        internal static bool IsEquipped(Player player, out WingDefinition definition, out ItemDrop.ItemData equippedItem)
        {
            definition = null;
            equippedItem = null;
            if (player == null) return false;
            foreach (var item in player.GetInventory().GetEquippedItems())
            {
                if (item?.m_dropPrefab == null) continue;
                definition = WingCatalog.FindByItemPrefab(item.m_dropPrefab.name);
                if (definition != null)
                {
                    equippedItem = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no argument, this returns the Hraesvelgr prefab.
        /// </summary>
        internal static GameObject GetItemPrefab()
        {
            return GetItemPrefab(WingCatalog.Hraesvelgr);
        }

        internal static GameObject GetItemPrefab(WingDefinition definition)
        {
            return ObjectDB.instance != null && definition != null ? ObjectDB.instance.GetItemPrefab(definition.ItemPrefab) : null;
        }

        private static void RemoveVanillaCapeAttachments(GameObject prefab)
        {
            // Walks backwards because DestroyImmediate removes each child at once, which would
            // shift the indices of later children.
            for (var index = prefab.transform.childCount - 1; index >= 0; index--)
            {
                var child = prefab.transform.GetChild(index);
                if (child.name.StartsWith("attach_", System.StringComparison.OrdinalIgnoreCase) || child.name == "attach")
                    Object.DestroyImmediate(child.gameObject);
            }
        }

        private static void ConfigureWorldDropVisual(GameObject itemPrefab, WingDefinition definition)
        {
            // The cloned cape's renderers are hidden so only the added wing model shows when
            // dropped.
            foreach (var renderer in itemPrefab.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
            var visual = Assets.WingAssetBundle.LoadPrefab(definition.VisualPrefab);
            if (visual == null) throw new System.InvalidOperationException("Missing world visual " + definition.VisualPrefab);
            // Adds a small, tilted copy of the wing model as a child of the item prefab, with its
            // colliders disabled so only the item's own colliders remain active.
            var copy = Object.Instantiate(visual, itemPrefab.transform, false);
            copy.name = definition.VisualPrefab + "_world";
            copy.transform.localPosition = new Vector3(0f, 0.18f, 0f);
            copy.transform.localRotation = Quaternion.Euler(78f, 0f, 0f);
            copy.transform.localScale = Vector3.one * 0.28f;
            foreach (var collider in copy.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
            foreach (var renderer in copy.GetComponentsInChildren<Renderer>(true)) renderer.enabled = true;
            var animator = copy.GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                // Plays the folded pose from its start, applies it with a zero-time update, then
                // disables the animator so the pose stays frozen.
                animator.Play("Wing_Folded_Idle", 0, 0f);
                animator.Update(0f);
                animator.enabled = false;
            }
        }
    }
}
