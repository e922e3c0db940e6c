// Stand-in for Valheim's Humanoid (game): an inventory, equipment slots (right hand, left hand for bows, shoulder),
// the equipped items' status effects, the shoulder item shown through VisEquipment, and the bow's draw.
using System.Collections.Generic;
using UnityEngine;

public partial class Humanoid : Character
{
    private const float AttackSeconds = 1f; // as long as an animation clip of unknown length
    private const float MinorActionSeconds = 1f; // equipping is a minor action, as long as a clip of unknown length

    public ItemDrop m_unarmedWeapon; // the weapon used with empty hands (none: no attack without a weapon)

    protected Inventory m_inventory;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_shoulderItem;
    protected float m_attackDrawTime = -1f; // below zero: no draw has started
    protected bool m_blocking;
    protected float m_minorActionTimer;
    protected Attack m_currentAttack;
    private float m_currentAttackTime;
    private readonly HashSet<int> m_equipmentStatusEffects = new HashSet<int>();

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon() =>
        m_rightItem ?? m_leftItem ?? (m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null);

    public bool IsItemEquiped(ItemDrop.ItemData item) =>
        item != null && (item == m_rightItem || item == m_leftItem || item == m_shoulderItem);

    // A one-handed weapon goes in the right hand and a bow in the left, each putting away the other; a shoulder item
    // goes on the shoulder.
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return false;
        if (IsItemEquiped(item)) return true;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        m_minorActionTimer = MinorActionSeconds;
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !IsItemEquiped(item)) return;
        if (item == m_rightItem) m_rightItem = null;
        if (item == m_leftItem) m_leftItem = null;
        if (item == m_shoulderItem) m_shoulderItem = null;
        item.m_equipped = false;
        m_attackDrawTime = -1f;
        m_minorActionTimer = MinorActionSeconds;
        SetupEquipment();
    }

    // The equipped items' status effects are added (at the item's quality) or removed, and VisEquipment is told
    // the shoulder item (its owner writes it to the ZDO, where every copy reads it).
    private void SetupEquipment()
    {
        var wanted = new Dictionary<int, ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_shoulderItem })
        {
            StatusEffect effect = item?.m_shared.m_equipStatusEffect;
            if (effect != null) wanted[effect.NameHash()] = item;
        }
        foreach (int hash in m_equipmentStatusEffects)
        {
            if (!wanted.ContainsKey(hash)) m_seman.RemoveStatusEffect(hash);
        }
        m_equipmentStatusEffects.Clear();
        foreach (var pair in wanted)
        {
            m_equipmentStatusEffects.Add(pair.Key);
            m_seman.AddStatusEffect(pair.Key, false, pair.Value.m_quality, 0f);
        }
        VisEquipment visEquipment = GetComponent<VisEquipment>();
        GameObject shoulder = m_shoulderItem?.m_dropPrefab;
        if (visEquipment != null) visEquipment.SetShoulderItem(shoulder != null ? shoulder.name : "", m_shoulderItem?.m_variant ?? 0);
    }

    public bool InAttack() => m_currentAttack != null;
    public bool IsBlocking() => m_blocking && !InAttack();
    public bool IsDrawingBow() => m_attackDrawTime > 0f && (GetCurrentWeapon()?.m_shared.m_attack.m_bowDraw ?? false);

    // How far the bow is drawn: the draw time over the attack's draw duration.
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        return Mathf.Clamp01(m_attackDrawTime / Mathf.Max(0.01f, weapon.m_shared.m_attack.m_drawDurationMin));
    }

    // Starts the current weapon's attack (a secondary attack is the same attack) unless one is going on.
    protected bool StartAttack(bool secondaryAttack)
    {
        if (InAttack() || !CanMove()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || weapon.m_shared.m_attack == null) return false;
        Attack attack = weapon.m_shared.m_attack.Clone();
        if (!attack.Start(this, weapon)) return false;
        m_currentAttack = attack;
        m_currentAttackTime = 0f;
        return true;
    }

    // An attack lasts a second; a stagger ends it.
    protected void UpdateAttack(float dt)
    {
        if (m_currentAttack == null) return;
        m_currentAttackTime += dt;
        if (m_currentAttackTime >= AttackSeconds || m_staggerTimer > 0f) m_currentAttack = null;
    }
}
