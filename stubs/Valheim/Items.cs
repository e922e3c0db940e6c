// Stand-in for Valheim's items (game): ItemDrop and its item data, Inventory, ObjectDB, Recipe, Piece.Requirement,
// CraftingStation and VisEquipment, in their plainest working form.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    // Serializable so that Instantiate gives a clone its own copy of the data.
    [Serializable]
    public partial class ItemData
    {
        public enum ItemType { None, Material, OneHandedWeapon, Bow, Ammo, Shoulder }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        // Like the game: the copy shares m_shared with the original.
        public ItemData Clone() => (ItemData)MemberwiseClone();
        /// <summary>
        /// Gives the shared base damage whatever m_quality is; the game's GetDamage adds a
        /// per-level bonus for each quality step above 1.
        /// </summary>
        public HitData.DamageTypes GetDamage() => m_shared.m_damages;
        public float GetWeight() => m_shared.m_weight * m_stack;

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public ItemType m_attachOverride;
            public float m_weight = 1f;
            public int m_maxQuality = 1;
            public float m_armor;
            public float m_armorPerLevel;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_destroyBroken = true;
            public bool m_canBeReparied = true;
            public StatusEffect m_equipStatusEffect;
            public Sprite[] m_icons = new Sprite[0];
            public string m_ammoType = "";
            public Skills.SkillType m_skillType;
            public HitData.DamageTypes m_damages;
            public float m_attackForce;
            public float m_backstabBonus = 1f;
            public bool m_dodgeable;
            public bool m_blockable;
            public Attack m_attack = new Attack();
        }
    }
}

// A fixed number of slots, one item a slot (no stacking).
public partial class Inventory
{
    public string m_name;
    public int m_width;
    public int m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || m_inventory.Count >= m_width * m_height) return false;
        if (!m_inventory.Contains(item)) m_inventory.Add(item);
        return true;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(item => item.m_equipped);

    public float GetTotalWeight()
    {
        float total = 0f;
        foreach (var item in m_inventory) total += item.GetWeight();
        return total;
    }
}

// Lookups read the lists, so whatever is added to them is found.
public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name) => m_items.Find(prefab => prefab != null && prefab.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.Find(prefab => prefab != null && prefab.name.GetStableHashCode() == hash);
    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(effect => effect != null && effect.name.GetStableHashCode() == nameHash);

    // Recipes are matched by the item's shared name token, as the game does.
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(recipe =>
        recipe != null && recipe.m_item != null && item != null && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public partial class Piece : MonoBehaviour
{
    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public partial class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

// The owner writes the shoulder item's hash to its ZDO; every copy reads it each frame and shows the item's
// "attach" children when it changed, so a remote copy (same ZDO, not owner) sees it too.
public partial class VisEquipment : MonoBehaviour
{
    private static readonly int ShoulderItemKey = "ShoulderItem".GetStableHashCode();
    private static readonly int ShoulderItemVariantKey = "ShoulderItemVariant".GetStableHashCode();

    public Player m_playerComponent;
    public string m_shoulderItem = "";
    public int m_shoulderItemVariant;
    public int m_currentShoulderItemHash;
    public int m_currentShoulderItemVariant;
    public List<GameObject> m_shoulderItemInstances = new List<GameObject>();

    private void Awake() { m_playerComponent = GetComponent<Player>(); }

    public void SetShoulderItem(string name, int variant)
    {
        m_shoulderItem = name ?? "";
        m_shoulderItemVariant = variant;
        ZNetView view = GetComponent<ZNetView>();
        if (view == null || !view.IsValid() || !view.IsOwner()) return;
        view.GetZDO().Set(ShoulderItemKey, Hash(m_shoulderItem));
        view.GetZDO().Set(ShoulderItemVariantKey, variant);
    }

    private void Update()
    {
        ZNetView view = GetComponent<ZNetView>();
        ZDO zdo = view != null ? view.GetZDO() : null;
        int hash = zdo != null ? zdo.GetInt(ShoulderItemKey, 0) : Hash(m_shoulderItem);
        int variant = zdo != null ? zdo.GetInt(ShoulderItemVariantKey, 0) : m_shoulderItemVariant;
        if (hash != m_currentShoulderItemHash || variant != m_currentShoulderItemVariant) SetShoulderEquipped(hash, variant, 0);
    }

    public bool SetShoulderEquipped(int hash, int variant, int dataVar)
    {
        if (hash == m_currentShoulderItemHash && variant == m_currentShoulderItemVariant) return false;
        foreach (var instance in m_shoulderItemInstances) Destroy(instance);
        m_shoulderItemInstances.Clear();
        m_currentShoulderItemHash = hash;
        m_currentShoulderItemVariant = variant;
        GameObject prefab = hash != 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
        if (prefab == null) return true;
        for (int i = 0; i < prefab.transform.childCount; i++)
        {
            GameObject child = prefab.transform.GetChild(i).gameObject;
            if (child.name.StartsWith("attach", StringComparison.OrdinalIgnoreCase))
                m_shoulderItemInstances.Add(Instantiate(child, transform, false));
        }
        return true;
    }

    private static int Hash(string name) => string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
}
