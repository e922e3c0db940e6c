// Stand-in for Valheim's status effects (game): SEMan (a character's effects: added as copies of ObjectDB's, updated,
// removed when their time runs out, and asked for their Modify* changes), StatusEffect and its EffectList.
using System.Collections.Generic;
using UnityEngine;

public partial class SEMan
{
    public static readonly int s_statusEffectTared = "Tared".GetStableHashCode();

    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f) =>
        Internal_AddStatusEffect(nameHash, resetTime, itemLevel, skillLevel, 0);

    // An effect already there is renewed (time reset if asked, new level); else ObjectDB's is copied and set up.
    public StatusEffect Internal_AddStatusEffect(int nameHash, bool resetTime, int itemLevel, float skillLevel, short worldLevel)
    {
        StatusEffect current = GetStatusEffect(nameHash);
        if (current != null)
        {
            if (resetTime) current.ResetTime();
            current.SetLevel(itemLevel, skillLevel);
            return current;
        }
        StatusEffect prefab = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (prefab == null || m_character == null || m_character.IsDead()) return null;
        StatusEffect effect = Object.Instantiate(prefab);
        effect.name = prefab.name;
        effect.Setup(m_character);
        effect.SetLevel(itemLevel, skillLevel);
        m_statusEffects.Add(effect);
        return effect;
    }

    /// <summary>
    /// quiet is ignored in this stub, which shows no stop message either way; in Valheim, quiet
    /// clears the effect's stop message before it stops.
    /// </summary>
    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null) return false;
        Remove(effect);
        return true;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray()) Remove(effect);
    }

    private void Remove(StatusEffect effect)
    {
        m_statusEffects.Remove(effect);
        effect.Stop();
        Object.Destroy(effect);
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(effect => effect.NameHash() == nameHash);
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray())
        {
            if (!m_statusEffects.Contains(effect)) continue;
            effect.UpdateStatusEffect(dt);
            if (effect.IsDone() && m_statusEffects.Contains(effect)) Remove(effect);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyAttack(skill, ref hitData);
    }
    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
    }
    public void ModifyFallDamage(float baseDamage, ref float damage)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyFallDamage(baseDamage, ref damage);
    }
    public void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyRunStaminaDrain(baseDrain, ref drain, dir);
    }
    public void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifySpeed(baseSpeed, ref speed, character, dir);
    }
    public void ModifyStaminaRegen(ref float staminaRegen)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyStaminaRegen(ref staminaRegen);
    }
    public void ModifyWalkVelocity(ref Vector3 vel)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyWalkVelocity(ref vel);
    }
}

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl; // seconds to live; 0: until removed
    public bool m_hidden;
    public bool m_cooldownIcon;
    public EffectList m_startEffects = new EffectList();

    protected Character m_character;
    protected float m_time;
    protected GameObject[] m_startEffectInstances;

    public int NameHash() => name.GetStableHashCode();

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (m_startEffects != null && character != null)
            m_startEffectInstances = m_startEffects.Create(character.GetCenterPoint(), character.transform.rotation, character.transform);
    }

    public virtual void SetAttacker(Character attacker) { }
    public virtual void SetLevel(int itemLevel, float skillLevel) { }
    public virtual void UpdateStatusEffect(float dt) { m_time += dt; }
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public void ResetTime() { m_time = 0f; }

    public virtual void Stop()
    {
        if (m_startEffectInstances == null) return;
        foreach (GameObject instance in m_startEffectInstances) if (instance != null) Destroy(instance);
        m_startEffectInstances = null;
    }

    public virtual void OnDestroy() { }

    public virtual string GetIconText() => m_ttl > 0f ? GetTimeString(m_ttl - m_time) : "";
    public virtual string GetTooltipString() => m_tooltip;

    // Whole seconds ("7", or "7s" with sufix), as minutes:seconds from a minute on or when always asked.
    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        int seconds = Mathf.Max(0, (int)System.Math.Ceiling(time));
        if (seconds >= 60 || alwaysShowMinutes) return (seconds / 60) + ":" + (seconds % 60).ToString("00");
        return seconds + (sufix ? "s" : "");
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyFallDamage(float baseDamage, ref float damage) { }
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyWalkVelocity(ref Vector3 velocity) { }
}

// Effect prefabs made at a place (attached to the character when asked).
public partial class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null)
    {
        var instances = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            GameObject instance = Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (effect.m_attach && baseParent != null) instance.transform.SetParent(baseParent, true);
            instances.Add(instance);
        }
        return instances.ToArray();
    }

    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
    }
}
