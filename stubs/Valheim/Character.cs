// Stand-in for Valheim's Character (game): health, a plain physics step on flat ground (y = 0) with water and tar,
// damage with push, status effects and stagger, and death leaving a ragdoll.
using System.Collections.Generic;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss }

    // Stand-in only: the water surface for every character (the host's "water HEIGHT"); far below the ground means none.
    public static float s_waterSurface = -10000f;
    private static readonly List<Character> s_characters = new List<Character>();

    // Plain rules of the stand-in's physics.
    private const float GroundAcceleration = 9.81f; // friction on the ground (and in the air for flyers): 1 g
    private const float SafeFallHeight = 4f;
    private const float FallDamagePerMetre = 8f;
    private const float StaggerSeconds = 1f; // as long as an animation clip of unknown length

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public bool m_flying;
    public float m_health = 10f; // maximum health of a creature (a player's comes from its food)
    public float m_speed = 4f;
    public float m_runSpeed = 7f;
    public float m_swimSpeed = 2f;
    public float m_turnSpeed = 300f;
    public float m_jumpForce = 8f;
    public float m_swimDepth = 1f; // a swimmer floats with its feet this deep under the surface
    public GameObject m_visual;
    public Transform m_eye;

    protected float m_waterLevel = -10000f;
    protected float m_tarLevel = -10000f;
    protected bool m_attackHold;
    protected Vector3 m_moveDir;
    protected bool m_run;
    protected SEMan m_seman;
    protected float m_staggerTimer;
    private Vector3 m_velocity;
    private float m_currentHealth;
    private float m_maxHealth;
    private bool m_dead;
    private bool m_groundContact;
    private float m_maxAirAltitude;
    private bool m_keepSwimVelocity;

    protected virtual void Awake()
    {
        s_characters.Add(this);
        m_seman = new SEMan(this);
        m_maxHealth = m_currentHealth = m_health;
        m_waterLevel = s_waterSurface;
        m_groundContact = transform.position.y <= 0.001f;
        m_maxAirAltitude = transform.position.y;
    }

    protected virtual void OnDestroy() { s_characters.Remove(this); }

    public static List<Character> GetAllCharacters() => s_characters;

    public SEMan GetSEMan() => m_seman;
    public GameObject GetVisual() => m_visual;
    public bool IsBoss() => m_boss;
    public bool IsDead() => m_dead;
    public Vector3 GetVelocity() => m_velocity;
    public Vector3 GetMoveDir() => m_moveDir;
    public float GetMass() { Rigidbody body = GetComponent<Rigidbody>(); return body != null ? body.mass : 1f; }

    // The body is its capsule (a CapsuleCollider on the character, else a capsule's defaults) standing on its feet.
    public float GetRadius()
    {
        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        Vector3 scale = transform.lossyScale;
        return (capsule != null ? capsule.radius : 0.5f) * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
    }
    public float GetHeight()
    {
        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        return Mathf.Max((capsule != null ? capsule.height : 2f) * Mathf.Abs(transform.lossyScale.y), GetRadius() * 2f);
    }
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * (GetHeight() / 2f);
    public Vector3 GetTopPoint() => transform.position + Vector3.up * GetHeight();
    public Vector3 GetEyePoint() => m_eye != null ? m_eye.position : GetTopPoint();
    // The character looks where its body faces.
    public Vector3 GetAimDir(Vector3 fromPoint) => transform.forward;
    public void FaceLookDirection()
    {
        Vector3 look = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
        if (look.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(look.normalized, Vector3.up);
    }

    public bool InWater() => m_waterLevel > transform.position.y;
    public bool InTar() => m_tarLevel > transform.position.y;
    public bool InLiquid() => InWater() || InTar();
    // A body swims from 0.3 m shallower than its floating depth: it leaves the water only once it has risen that much.
    public bool IsSwimming() => m_waterLevel - transform.position.y > m_swimDepth - 0.3f;
    public bool IsOnGround() => m_groundContact;

    // Stand-in only: the character steps into tar whose surface lies a metre above the water (or the ground).
    public void StepIntoTar()
    {
        m_tarLevel = Mathf.Max(0f, s_waterSurface) + 1f;
        m_seman.AddStatusEffect(SEMan.s_statusEffectTared, true);
    }

    public float GetHealth() => m_currentHealth;
    public float GetMaxHealth() => m_maxHealth;
    public void SetHealth(float health) { m_currentHealth = Mathf.Clamp(health, 0f, m_maxHealth); }
    protected void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        if (m_currentHealth > health) m_currentHealth = health;
    }
    public void Heal(float hp, bool showText = true)
    {
        if (hp > 0f && !m_dead) m_currentHealth = Mathf.Min(m_maxHealth, m_currentHealth + hp);
    }

    public virtual void UseStamina(float stamina) { }
    public virtual bool HaveStamina(float amount = 0f) => true;

    // No skills are learned in the stand-in: every level is 0. A hit's strength is not random: half at level 0, full at 100.
    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;
    public float GetSkillFactor(Skills.SkillType skill) => GetSkillLevel(skill) / 100f;
    public float GetRandomSkillFactor(Skills.SkillType skill) => Mathf.Lerp(0.5f, 1f, GetSkillFactor(skill));

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
        else System.Console.WriteLine("[" + type + "] " + msg);
    }

    public void Damage(HitData hit)
    {
        if (hit == null || m_dead) return;
        ApplyPushback(hit);
        ApplyDamage(hit, true, true, HitData.DamageModifier.Normal);
        if (hit.m_statusEffectHash != 0)
        {
            StatusEffect effect = m_seman.AddStatusEffect(hit.m_statusEffectHash, true, hit.m_itemLevel, hit.m_skillLevel);
            if (effect != null) effect.SetAttacker(hit.GetAttacker());
        }
    }

    // Health falls by the hit's total damage; death follows at the next physics step.
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod)
    {
        if (m_dead) return;
        m_currentHealth = Mathf.Max(0f, m_currentHealth - Mathf.Max(0f, hit.GetTotalDamage()));
    }

    // A push gives the body a horizontal speed of force / mass along the hit; friction then takes it away.
    private void ApplyPushback(HitData hit)
    {
        Vector3 direction = Vector3.ProjectOnPlane(hit.m_dir, Vector3.up);
        if (hit.m_pushForce <= 0f || direction.sqrMagnitude < 0.0001f) return;
        m_velocity += direction.normalized * (hit.m_pushForce / Mathf.Max(0.01f, GetMass()));
    }

    // The character cannot move (nor attack) for a second.
    public void Stagger(Vector3 forceDirection)
    {
        if (!m_dead) m_staggerTimer = StaggerSeconds;
    }

    public bool CanMove() => !m_dead && m_staggerTimer <= 0f;
    public bool IsStaggering() => m_staggerTimer > 0f;

    // Stand-in only: the physics step the host calls once a frame for every character (as the game's FixedUpdate).
    // Only the owner of a networked character simulates it.
    public void CustomFixedUpdate(float dt)
    {
        ZNetView view = GetComponent<ZNetView>();
        if (m_dead || (view != null && view.IsValid() && !view.IsOwner())) return;
        if (m_currentHealth <= 0f) { OnDeath(); return; }
        m_waterLevel = s_waterSurface;
        if (InTar()) m_seman.AddStatusEffect(SEMan.s_statusEffectTared, true);
        m_seman.Update(dt);
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
        UpdateCharacter(dt);
        if (IsSwimming())
        {
            m_maxAirAltitude = transform.position.y;
            UpdateSwimming(dt);
        }
        else
        {
            UpdateWalking(dt);
        }
        UpdateBody(dt);
    }

    // What a kind of character does each step before it moves (a player: food, stamina and attacks).
    protected virtual void UpdateCharacter(float dt) { }

    private void UpdateWalking(float dt)
    {
        bool canMove = CanMove();
        m_keepSwimVelocity = false;
        Vector3 velocity = m_velocity;
        if (m_groundContact || m_flying)
        {
            Vector3 direction = canMove ? Horizontal(m_moveDir, 1f) : Vector3.zero;
            bool run = m_run && m_groundContact && direction.sqrMagnitude > 0.0001f && UseRunStamina(direction, dt);
            float speed = run ? m_runSpeed : m_speed;
            m_seman.ModifySpeed(speed, ref speed, this, direction);
            Vector3 horizontal = Vector3.MoveTowards(new Vector3(velocity.x, 0f, velocity.z), direction * speed, GroundAcceleration * dt);
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;
            if (m_flying) velocity.y = Mathf.MoveTowards(velocity.y, 0f, GroundAcceleration * dt);
        }
        m_seman.ModifyWalkVelocity(ref velocity);
        m_velocity = velocity;
        if (InTar()) ApplyLiquidResistance();
        if (canMove) UpdateRotation(m_turnSpeed, dt, true);
    }

    // The horizontal part of a vector, no longer than maxLength.
    private static Vector3 Horizontal(Vector3 vector, float maxLength)
    {
        vector.y = 0f;
        float length = vector.magnitude;
        return length > maxLength ? vector * (maxLength / length) : vector;
    }

    // Running costs nothing for a creature; a player pays stamina for it.
    protected virtual bool UseRunStamina(Vector3 direction, float dt) => true;

    public void UpdateSwimming(float dt)
    {
        Vector3 direction = CanMove() ? Horizontal(m_moveDir, 1f) : Vector3.zero;
        float speed = m_swimSpeed;
        m_seman.ModifySpeed(speed, ref speed, this, direction);
        Vector3 horizontal = Vector3.MoveTowards(new Vector3(m_velocity.x, 0f, m_velocity.z), direction * speed, GroundAcceleration * dt);
        // The water carries the body toward its floating depth, at swimming speed at most.
        float vertical = m_keepSwimVelocity
            ? m_velocity.y
            : Mathf.Clamp((m_waterLevel - m_swimDepth - transform.position.y) / dt, -m_swimSpeed, m_swimSpeed);
        m_keepSwimVelocity = false;
        m_velocity = new Vector3(horizontal.x, vertical, horizontal.z);
        if (CanMove()) UpdateRotation(m_turnSpeed, dt, true);
    }

    // Sets the body's velocity; without damping the next swimming step keeps its vertical speed.
    public void ForceJump(Vector3 vel, bool applyDamping = true)
    {
        m_velocity = vel;
        m_keepSwimVelocity = !applyDamping;
    }

    protected void Jump()
    {
        if (!m_groundContact || IsSwimming() || !CanMove()) return;
        m_velocity.y = m_jumpForce;
    }

    // Tar (above the water) holds a body to a crawl of 1 m/s.
    public void ApplyLiquidResistance()
    {
        if (m_tarLevel <= m_waterLevel || !InTar()) return;
        Vector3 horizontal = Horizontal(m_velocity, 1f);
        m_velocity.x = horizontal.x;
        m_velocity.z = horizontal.z;
    }

    // Turns the body toward where it moves; returns the angle still to turn.
    public float UpdateRotation(float turnSpeed, float dt, bool smooth)
    {
        Vector3 direction = Vector3.ProjectOnPlane(m_moveDir, Vector3.up);
        if (direction.sqrMagnitude < 0.0001f) return 0f;
        Quaternion target = Quaternion.LookRotation(direction.normalized, Vector3.up);
        transform.rotation = smooth ? Quaternion.RotateTowards(transform.rotation, target, turnSpeed * dt) : target;
        return Quaternion.Angle(transform.rotation, target);
    }

    // The rigid body's part: gravity (not for swimmers and flyers), moving, and landing on the ground at y = 0.
    private void UpdateBody(float dt)
    {
        if (!IsSwimming() && !m_flying) m_velocity += Physics.gravity * dt;
        Vector3 position = transform.position + m_velocity * dt;
        if (position.y <= 0f)
        {
            position.y = 0f;
            if (!m_groundContact) Land();
            if (m_velocity.y < 0f) m_velocity.y = 0f;
            m_groundContact = true;
            m_maxAirAltitude = 0f;
        }
        else
        {
            m_groundContact = false;
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, position.y);
        }
        transform.position = position;
        Rigidbody body = GetComponent<Rigidbody>();
        if (body != null) body.linearVelocity = m_velocity;
    }

    private void Land()
    {
        float fall = m_maxAirAltitude;
        if (m_flying || fall <= SafeFallHeight) return;
        float damage = (fall - SafeFallHeight) * FallDamagePerMetre;
        m_seman.ModifyFallDamage(damage, ref damage);
        if (damage <= 0f) return;
        HitData hit = new HitData { m_point = transform.position, m_dir = -Vector3.up };
        hit.m_damage.m_damage = damage;
        Damage(hit);
    }

    // A ragdoll (with a network view) takes the body's place and its visual (the bones), and the character is removed.
    private void OnDeath()
    {
        m_dead = true;
        m_seman.RemoveAllStatusEffects(true);
        var corpse = new GameObject(Utils.GetPrefabName(gameObject) + "_ragdoll");
        corpse.transform.position = transform.position;
        corpse.transform.rotation = transform.rotation;
        if (m_visual != null) m_visual.transform.SetParent(corpse.transform, true);
        corpse.AddComponent<ZNetView>();
        Ragdoll ragdoll = corpse.AddComponent<Ragdoll>();
        OnRagdollCreated(ragdoll);
        Destroy(gameObject);
    }

    // The game dresses the ragdoll like the character here; the stand-in's corpse already has the body's visual.
    public void OnRagdollCreated(Ragdoll ragdoll)
    {
    }
}
