// Stand-in for Valheim's Player (game): the frame's controls, stamina (use, regeneration, running), food values that
// give the maxima, attacks and the bow's draw, known recipes.
using System.Collections.Generic;
using UnityEngine;

public partial class Player : Humanoid
{
    // Plain rules of the stand-in.
    private const float StaminaRegen = 6f; // a second, once stamina has not been used for a second
    private const float StaminaRegenDelay = 1f;

    public static Player m_localPlayer;

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_maxCarryWeight = 300f;
    public float m_runStaminaDrain = 10f; // a second

    private float m_stamina;
    private float m_maxStamina;
    private float m_maxEitr;
    private float m_staminaRegenTimer;
    private float m_teleportTimer;
    private bool m_attack;
    private bool m_secondaryAttack;
    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();

    protected override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        UpdateFood();
        SetHealth(GetMaxHealth());
        m_stamina = m_maxStamina;
    }

    // The frame's input: movedir in world space; a button's first frame is its press (attack, secondaryAttack, jump),
    // every frame it is down its hold.
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        m_moveDir = movedir;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_blocking = blockHold;
        m_run = run;
        if (jump) Jump();
    }

    // No food in the stand-in: the base values, and no eitr.
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
    }

    private void UpdateFood()
    {
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp);
        m_maxStamina = stamina;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
        m_maxEitr = eitr;
    }

    public float GetMaxEitr() => m_maxEitr;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    public override void UseStamina(float stamina)
    {
        if (stamina <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_staminaRegenTimer = StaminaRegenDelay;
    }

    public override bool HaveStamina(float amount = 0f) => m_stamina > 0f && m_stamina >= amount;

    protected override bool UseRunStamina(Vector3 direction, float dt)
    {
        if (!HaveStamina()) return false;
        float drain = m_runStaminaDrain;
        m_seman.ModifyRunStaminaDrain(m_runStaminaDrain, ref drain, direction);
        UseStamina(drain * dt);
        return true;
    }

    protected override void UpdateCharacter(float dt)
    {
        UpdateFood();
        if (m_staminaRegenTimer > 0f)
        {
            m_staminaRegenTimer -= dt;
        }
        else if (m_stamina < m_maxStamina)
        {
            float regen = StaminaRegen;
            m_seman.ModifyStaminaRegen(ref regen);
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + regen * dt);
        }
        if (m_minorActionTimer > 0f) m_minorActionTimer -= dt;
        if (m_teleportTimer > 0f) m_teleportTimer -= dt;
        UpdateAttack(dt);
        PlayerAttackInput(dt);
    }

    private void PlayerAttackInput(float dt)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon != null && weapon.m_shared.m_attack != null && weapon.m_shared.m_attack.m_bowDraw)
        {
            UpdateAttackBowDraw(weapon, dt);
        }
        else if ((m_attack || m_secondaryAttack) && !InMinorAction())
        {
            StartAttack(!m_attack);
        }
    }

    // The bow draws while attack is held once the draw has started, which cannot happen in the air nor during a
    // minor action; letting go of a drawn bow shoots.
    public void UpdateAttackBowDraw(ItemDrop.ItemData weapon, float dt)
    {
        if (m_attackHold && !InMinorAction() && !IsBlocking())
        {
            if (m_attackDrawTime >= 0f) m_attackDrawTime += dt;
            else if (IsOnGround()) m_attackDrawTime = 0f;
            return;
        }
        if (!m_attackHold && m_attackDrawTime > 0f) StartAttack(false);
        m_attackDrawTime = -1f;
    }

    // Equipping or unequipping is a minor action.
    public bool InMinorAction() => m_minorActionTimer > 0f;

    // The body is put there at once; the teleport then lasts a second (the game loads the place meanwhile).
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        m_teleportTimer = 1f;
        return true;
    }

    public bool IsTeleporting() => m_teleportTimer > 0f;
    public bool IsAttached() => false;
    public bool IsAttachedToShip() => false;
    public bool InPlaceMode() => false;

    public void AddKnownRecipe(Recipe recipe)
    {
        if (recipe?.m_item != null) m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
    }

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);
}
