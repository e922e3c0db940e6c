// Stand-in for Jotunn's item API (modding library): item configs, custom items and status effects cloned
// from and registered into Valheim's ObjectDB and ZNetScene, and the vanilla-prefabs event.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
        public const string Forge = "forge";
    }

    public partial class RequirementConfig
    {
        public string Item;
        public int Amount = 1;
        public int AmountPerLevel;
    }

    public partial class ItemConfig
    {
        // Name, Description and Weight replace the cloned item's values only when set.
        public string Name;
        public string Description;
        public float? Weight;
        // A station prefab name (see CraftingStations); null or empty crafts without a station.
        public string CraftingStation;
        public int MinStationLevel = 1;
        public int Amount = 1;
        internal readonly List<RequirementConfig> Requirements = new();

        public void AddRequirement(string item, int amount, int amountPerLevel)
        {
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount, AmountPerLevel = amountPerLevel });
        }

        internal void Apply(ItemDrop.ItemData.SharedData shared)
        {
            if (Name != null) shared.m_name = Name;
            if (Description != null) shared.m_description = Description;
            if (Weight.HasValue) shared.m_weight = Weight.Value;
        }
    }
}

namespace Jotunn.Entities
{
    public partial class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject vanilla = Managers.PrefabManager.FindVanillaPrefab(basePrefabName)
                ?? throw new InvalidOperationException("CustomItem " + name + ": no vanilla prefab named " + basePrefabName);
            ItemPrefab = Managers.PrefabManager.CreateClone(vanilla, name);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>()
                ?? throw new InvalidOperationException("CustomItem " + name + ": " + basePrefabName + " has no ItemDrop");
            // The copied item data must name the clone, not the vanilla prefab, as the item it drops.
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
            ItemConfig = itemConfig;
            itemConfig?.Apply(ItemDrop.m_itemData.m_shared);
        }

        public GameObject ItemPrefab { get; }
        internal ItemDrop ItemDrop { get; }
        internal ItemConfig ItemConfig { get; }
    }

    public partial class CustomStatusEffect
    {
        // fixReference asks Jotunn to resolve placeholder references to vanilla assets; the stand-in has none to resolve.
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }

        public StatusEffect StatusEffect { get; }
    }
}

namespace Jotunn.Managers
{
    public partial class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        // Created prefabs live under this inactive object, so they stay templates outside the running world.
        private static GameObject _container;

        // Stand-in only: the host calls this once ObjectDB and ZNetScene hold the vanilla prefabs.
        public static void RaiseVanillaPrefabsAvailable()
        {
            if (ObjectDB.instance == null || ZNetScene.instance == null)
                throw new InvalidOperationException("ObjectDB and ZNetScene must exist before the vanilla prefabs are available");
            OnVanillaPrefabsAvailable?.Invoke();
        }

        internal static GameObject FindVanillaPrefab(string name)
        {
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (prefab == null && ZNetScene.instance != null) prefab = ZNetScene.instance.m_prefabs.Find(p => p != null && p.name == name);
            return prefab;
        }

        internal static GameObject CreateClone(GameObject original, string name)
        {
            GameObject clone = Object.Instantiate(original, Container.transform);
            clone.name = name;
            return clone;
        }

        internal static GameObject CreateEmpty(string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(Container.transform, false);
            return prefab;
        }

        private static GameObject Container
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject("JotunnPrefabs");
                    _container.SetActive(false);
                }
                return _container;
            }
        }
    }

    public partial class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        // Stations made for names that no ZNetScene prefab carries, one per name.
        private readonly Dictionary<string, CraftingStation> _madeStations = new();

        /// <summary>
        /// Items go straight into ObjectDB, ZNetScene and the recipe list, and false comes back
        /// while either manager is missing. Jotunn keeps added items and registers them whenever
        /// ObjectDB loads.
        /// </summary>
        public bool AddItem(CustomItem customItem)
        {
            ObjectDB db = ObjectDB.instance;
            ZNetScene scene = ZNetScene.instance;
            if (customItem?.ItemPrefab == null || db == null || scene == null) return false;
            GameObject prefab = customItem.ItemPrefab;
            if (db.m_items.Exists(p => p != null && p.name == prefab.name)) return false;
            Recipe recipe = CreateRecipe(customItem);
            if (recipe == null) return false;
            db.m_items.Add(prefab);
            scene.m_prefabs.Add(prefab);
            db.m_recipes.Add(recipe);
            return true;
        }

        /// <summary>
        /// Effects go straight into the current ObjectDB. Jotunn keeps them and adds them whenever
        /// ObjectDB loads.
        /// </summary>
        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            StatusEffect effect = customStatusEffect?.StatusEffect;
            ObjectDB db = ObjectDB.instance;
            if (effect == null || db == null || db.m_StatusEffects.Exists(e => e != null && e.name == effect.name)) return false;
            db.m_StatusEffects.Add(effect);
            return true;
        }

        // Null when a required item is not in ObjectDB: the item is then rejected.
        private Recipe CreateRecipe(CustomItem customItem)
        {
            ItemConfig config = customItem.ItemConfig ?? new ItemConfig();
            var resources = new List<Piece.Requirement>();
            foreach (RequirementConfig requirement in config.Requirements)
            {
                GameObject item = ObjectDB.instance.GetItemPrefab(requirement.Item);
                ItemDrop resource = item != null ? item.GetComponent<ItemDrop>() : null;
                if (resource == null) return null;
                resources.Add(new Piece.Requirement { m_resItem = resource, m_amount = requirement.Amount, m_amountPerLevel = requirement.AmountPerLevel, m_recover = true });
            }
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + customItem.ItemPrefab.name;
            recipe.m_item = customItem.ItemDrop;
            recipe.m_amount = config.Amount;
            recipe.m_craftingStation = GetCraftingStation(config.CraftingStation);
            recipe.m_minStationLevel = config.MinStationLevel;
            recipe.m_resources = resources.ToArray();
            return recipe;
        }

        private CraftingStation GetCraftingStation(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            GameObject prefab = ZNetScene.instance.m_prefabs.Find(p => p != null && p.name == name);
            CraftingStation station = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
            if (station != null) return station;
            if (!_madeStations.TryGetValue(name, out station) || station == null)
                _madeStations[name] = station = PrefabManager.CreateEmpty(name).AddComponent<CraftingStation>();
            return station;
        }
    }
}
