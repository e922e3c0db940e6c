// Stand-in for Valheim's combat (game): HitData and its damage types, Attack (melee hits in front, or a projectile),
// Projectile/IProjectile (flies each frame and damages the first character whose capsule it enters), Skills, Ragdoll.
using UnityEngine;

public partial class HitData
{
    public enum DamageModifier { Normal }
    public enum HitType { Undefined, PlayerHit }

    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;

        /// <summary>
        /// Only the four kinds held here are summed; the game's DamageTypes also holds other kinds,
        /// such as fire and frost, and counts them in its total.
        /// </summary>
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
        }
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public bool m_dodgeable;
    public bool m_blockable;
    public Vector3 m_point;
    public Vector3 m_dir;
    public int m_statusEffectHash;
    public float m_skillLevel;
    public short m_itemLevel;
    public byte m_itemWorldLevel;
    public Skills.SkillType m_skill;
    public float m_skillRaiseAmount = 1f;
    public float m_healthReturn;
    public HitType m_hitType;
    public Character m_attacker; // the game keeps the attacker's network id

    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public Character GetAttacker() => m_attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public partial class Attack
{
    public bool m_bowDraw;
    public float m_drawDurationMin = 1f; // seconds to a full draw
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_attackHitNoise;
    public float m_attackStamina = 10f;
    public float m_attackRange = 2f;

    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;

    public Attack Clone() => (Attack)MemberwiseClone();

    // Pays the stamina (through the attacker's status effects) and attacks at once: a melee hit, or a projectile.
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        float stamina = m_attackStamina;
        character.GetSEMan().ModifyAttackStaminaUsage(m_attackStamina, ref stamina);
        if (stamina > 0f && !character.HaveStamina(stamina)) return false;
        character.UseStamina(stamina);
        // The hit or projectile happens inside Start, whereas in the game Start begins an attack
        // animation and the hit comes later from that animation.
        if (m_attackProjectile != null) FireProjectile();
        else DoMeleeAttack();
        return true;
    }

    // Hits every living enemy in front of the attacker whose body is within reach.
    public void DoMeleeAttack()
    {
        Vector3 origin = m_character.GetCenterPoint();
        foreach (Character target in Character.GetAllCharacters().ToArray())
        {
            if (target == null || target == m_character || target.IsDead() || !BaseAI.IsEnemy(m_character, target)) continue;
            Vector3 toTarget = Vector3.ProjectOnPlane(target.GetCenterPoint() - origin, Vector3.up);
            if (toTarget.magnitude - target.GetRadius() > m_attackRange || Vector3.Dot(toTarget, m_character.transform.forward) <= 0f) continue;
            HitData hit = CreateHit(target.GetCenterPoint(), toTarget.normalized);
            target.Damage(hit);
        }
    }

    private void FireProjectile()
    {
        Vector3 direction = m_character.GetAimDir(m_character.GetEyePoint());
        float speed = m_projectileVel * (m_bowDraw ? m_character.GetAttackDrawPercentage() : 1f);
        GameObject instance = Object.Instantiate(m_attackProjectile, m_character.GetEyePoint(), Quaternion.LookRotation(direction));
        IProjectile projectile = instance.GetComponent<IProjectile>();
        projectile?.Setup(m_character, direction * speed, m_attackHitNoise, CreateHit(Vector3.zero, direction), m_weapon, null);
    }

    private HitData CreateHit(Vector3 point, Vector3 direction)
    {
        Skills.SkillType skill = m_weapon.m_shared.m_skillType;
        var hit = new HitData
        {
            m_damage = m_weapon.GetDamage(),
            m_pushForce = m_weapon.m_shared.m_attackForce,
            m_backstabBonus = m_weapon.m_shared.m_backstabBonus,
            m_dodgeable = m_weapon.m_shared.m_dodgeable,
            m_blockable = m_weapon.m_shared.m_blockable,
            m_point = point,
            m_dir = direction,
            m_skill = skill,
            m_skillLevel = m_character.GetSkillLevel(skill),
            m_itemLevel = (short)m_weapon.m_quality,
            m_hitType = m_character is Player ? HitData.HitType.PlayerHit : HitData.HitType.Undefined
        };
        hit.m_damage.Modify(m_character.GetRandomSkillFactor(skill));
        hit.SetAttacker(m_character);
        m_character.GetSEMan().ModifyAttack(skill, ref hit);
        return hit;
    }
}

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

public partial class Projectile : MonoBehaviour, IProjectile
{
    private const float Step = 0.1f; // the path of a frame is checked every 10 cm

    public GameObject m_visual;
    public float m_ttl = 4f;
    public float m_gravity; // downward acceleration, m/s²

    private Character m_owner;
    private Vector3 m_vel;
    private float m_hitNoise;
    private HitData m_originalHitData;
    private ItemDrop.ItemData m_weapon;
    private ItemDrop.ItemData m_ammo;
    private bool m_didSetup;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitNoise = hitNoise;
        m_originalHitData = hitData;
        m_weapon = item;
        m_ammo = ammo;
        m_didSetup = true;
        if (velocity.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(velocity.normalized);
    }

    // Flies, hits the first character (not its owner) whose capsule its path enters, ends on the ground or after its ttl.
    private void Update()
    {
        if (!m_didSetup) return;
        float dt = Time.deltaTime;
        m_vel -= Vector3.up * (m_gravity * dt);
        Vector3 from = transform.position, move = m_vel * dt;
        int steps = Mathf.Max(1, (int)System.Math.Ceiling(move.magnitude / Step));
        for (int i = 1; i <= steps; i++)
        {
            Vector3 point = from + move * ((float)i / steps);
            Character target = FindCharacterAt(point);
            if (target != null)
            {
                transform.position = point;
                if (m_originalHitData != null)
                {
                    m_originalHitData.m_point = point;
                    m_originalHitData.m_dir = m_vel.normalized;
                    target.Damage(m_originalHitData);
                }
                Destroy(gameObject);
                return;
            }
        }
        transform.position = from + move;
        if (m_vel.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(m_vel.normalized);
        m_ttl -= dt;
        // The ground here is the plane y = 0, and only character capsules are tested; the game's
        // projectile checks physics colliders, so it also stops on terrain and buildings.
        if (m_ttl <= 0f || transform.position.y <= 0f) Destroy(gameObject);
    }

    private Character FindCharacterAt(Vector3 point)
    {
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == null || character == m_owner || character.IsDead()) continue;
            float radius = character.GetRadius();
            Vector3 feet = character.transform.position;
            float axisY = Mathf.Clamp(point.y, feet.y + radius, Mathf.Max(feet.y + radius, feet.y + character.GetHeight() - radius));
            if ((point - new Vector3(feet.x, axisY, feet.z)).magnitude <= radius) return character;
        }
        return null;
    }
}

public partial class Skills : MonoBehaviour
{
    public enum SkillType { None, Knives, Bows, Unarmed, BloodMagic }
}

// A corpse; its network view carries what is written about it.
public partial class Ragdoll : MonoBehaviour
{
    private ZNetView m_nview;

    public void Awake() { m_nview = GetComponent<ZNetView>(); }
}
