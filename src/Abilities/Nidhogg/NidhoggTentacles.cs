/*
 * Implements the Nidhogg wing's ground cast, which costs health, roots enemies within 20 units
 * after a delay and drains them to heal the caster. TryActivate validates the request, pays the
 * cost, starts the cooldown and stores a PendingCast. Tick must then be called for that player so
 * the impact lands at ImpactDelay and the cast completes at CastDuration; Cancel drops a cast
 * early. The impact applies SE_NidhoggBound by its hash, and RegisterStatusEffect adds that effect
 * through Jotunn once. The bound effect zeroes movement, a Harmony patch makes CanMove false, and
 * health drains once per second.
 */
using System.Collections.Generic;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Visuals;

namespace WingsOfTheForgottenGods.Abilities.Nidhogg
{
    internal static class NidhoggTentacles
    {
        internal const float HealthCost = 20f;
        internal const float Radius = 20f;
        /// <summary>
        /// Default lifetime given at registration. SetLevel replaces it per target from mass and
        /// quality.
        /// </summary>
        internal const float BindDuration = 8f;
        internal const float Cooldown = 90f;
        internal const float ImpactDelay = 1.12f;
        internal const float CastDuration = 2.2f;
        private static readonly Dictionary<Player, float> LastCastTimes = new Dictionary<Player, float>();
        /// <summary>
        /// Casts between TryActivate and completion or cancellation, one per player. An entry
        /// blocks a second cast and makes IsCasting true.
        /// </summary>
        private static readonly Dictionary<Player, PendingCast> PendingCasts = new Dictionary<Player, PendingCast>();
        private static bool _statusRegistered;

        private sealed class PendingCast
        {
            internal readonly float StartedAt;
            internal readonly int Quality;
            /// <summary>
            /// Set on the first Tick past ImpactDelay so the impact lands only once per cast.
            /// </summary>
            internal bool Impacted;

            internal PendingCast(float startedAt, int quality)
            {
                StartedAt = startedAt;
                Quality = quality;
            }
        }

        internal static void RegisterStatusEffect()
        {
            if (_statusRegistered)
            {
                return;
            }

            SE_NidhoggBound status = ScriptableObject.CreateInstance<SE_NidhoggBound>();
            status.name = SE_NidhoggBound.EffectName;
            status.m_name = "$se_nidhogg_bound";
            status.m_tooltip = "$se_nidhogg_bound_desc";
            status.m_hidden = true;
            status.m_ttl = BindDuration;

            // Borrows the start effects of the game's Immobilized status when it can be found;
            // SE_NidhoggBound recolours their instances on Setup.
            StatusEffect vanilla = ResolveVanillaImmobilized();
            if (vanilla != null)
            {
                status.m_startEffects = vanilla.m_startEffects;
                Core.ModLog.Info("Nidhogg bind reuses Valheim Immobilized roots");
            }
            else
            {
                Core.ModLog.Warning("Valheim Immobilized status effect was not found; Nidhogg bind will use its procedural tendrils only");
            }

            Jotunn.Managers.ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(status, fixReference: false));
            _statusRegistered = true;
        }

        internal static float GetCooldownRemaining(Player player)
        {
            if (!WingFlightRuntime.AbilityCooldownsEnabled)
            {
                return 0f;
            }

            // A cast at time 100 leaves 60 seconds at time 130. With no recorded cast, or with
            // cooldowns disabled, the result is 0.
            return player != null && LastCastTimes.TryGetValue(player, out float lastCast)
                ? Mathf.Max(0f, Cooldown - (Time.time - lastCast))
                : 0f;
        }

        internal static void ResetCooldown(Player player)
        {
            if (player != null)
            {
                LastCastTimes.Remove(player);
            }
        }

        internal static bool IsCasting(Player player)
        {
            return player != null && PendingCasts.ContainsKey(player);
        }

        internal static bool TryActivate(Player player, WingDefinition definition, int quality, WingFlightMachine machine, WingVisualController visual)
        {
            if (player == null || definition == null || machine == null || visual == null || definition.AbilityKind != WingAbilityKind.Nidhogg)
            {
                return false;
            }

            if (PendingCasts.ContainsKey(player) || GetCooldownRemaining(player) > 0f)
            {
                return false;
            }

            if (!player.IsOnGround() || player.IsSwimming() || player.InLiquid())
            {
                player.Message(MessageHud.MessageType.Center, "$msg_nidhogg_requires_ground");
                return false;
            }

            // Health must be strictly above the cost, so at exactly 20 the cast is refused and
            // paying it cannot take health to zero.
            if (player.GetHealth() <= HealthCost)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_nidhogg_requires_health");
                return false;
            }

            // Checked before any cost is paid, so a refused start leaves health and cooldown
            // untouched.
            if (!machine.BeginAbilityAttack(player, visual, CastDuration))
            {
                return false;
            }

            float now = Time.time;
            player.SetHealth(player.GetHealth() - HealthCost);
            if (WingFlightRuntime.AbilityCooldownsEnabled)
            {
                LastCastTimes[player] = now;
            }
            // Quality is clamped to 1–4 here, and the bound effect clamps the same range again in
            // SetLevel.
            PendingCasts[player] = new PendingCast(now, Mathf.Clamp(quality, 1, 4));
            player.FaceLookDirection();
            visual.RequestNidhoggCast(CastDuration, ImpactDelay);
            return true;
        }

        internal static void Tick(Player player, WingFlightMachine machine, WingVisualController visual)
        {
            if (player == null || machine == null || visual == null || !PendingCasts.TryGetValue(player, out PendingCast cast))
            {
                return;
            }

            // Dying, teleporting or being attached ends the cast; if the impact has not landed
            // yet, it never does.
            if (player.IsDead() || player.IsTeleporting() || player.IsAttached() || player.IsAttachedToShip())
            {
                Cancel(player, visual);
                return;
            }

            float elapsed = Time.time - cast.StartedAt;
            // Impact is checked before completion. If the first Tick after the start runs at an
            // elapsed 2.5 seconds, both happen in that one call.
            if (!cast.Impacted && elapsed >= ImpactDelay)
            {
                cast.Impacted = true;
                ApplyImpact(player, cast.Quality);
            }

            if (elapsed >= CastDuration)
            {
                PendingCasts.Remove(player);
                visual.CompleteNidhoggCast();
            }
        }

        /// <summary>
        /// The health cost and any cooldown are not refunded. A null visual only skips finishing
        /// the cast animation.
        /// </summary>
        internal static void Cancel(Player player, WingVisualController visual)
        {
            if (player != null)
            {
                PendingCasts.Remove(player);
            }

            visual?.CompleteNidhoggCast();
        }

        private static void ApplyImpact(Player player, int quality)
        {
            Vector3 origin = player.GetCenterPoint();
            List<Character> characters = Character.GetAllCharacters();
            for (int index = 0; index < characters.Count; index++)
            {
                Character candidate = characters[index];
                if (candidate == null || candidate == player || candidate.IsDead() || !BaseAI.IsEnemy(player, candidate))
                {
                    continue;
                }

                Vector3 delta = candidate.GetCenterPoint() - origin;
                // Compares squared lengths against 400, avoiding a square root per candidate;
                // bosses are not excluded here.
                if (delta.sqrMagnitude > Radius * Radius)
                {
                    continue;
                }

                // The hit carries no damage, only the bound status by hash, the clamped quality as
                // item level and the caster's Blood Magic level. Its direction falls back to the
                // caster's facing when the target sits at the origin.
                HitData hit = new HitData
                {
                    m_point = candidate.GetCenterPoint(),
                    m_dir = delta.sqrMagnitude > 0.001f ? delta.normalized : player.transform.forward,
                    m_statusEffectHash = SE_NidhoggBound.EffectHash,
                    m_itemLevel = (short)quality,
                    m_skill = Skills.SkillType.BloodMagic,
                    m_skillLevel = player.GetSkillLevel(Skills.SkillType.BloodMagic),
                    m_blockable = false,
                    m_dodgeable = false,
                    m_hitType = HitData.HitType.PlayerHit
                };
                hit.SetAttacker(player);
                candidate.Damage(hit);
            }
        }

        private static StatusEffect ResolveVanillaImmobilized()
        {
            if (ObjectDB.instance == null)
            {
                return null;
            }

            // Looks the game's immobilizing effect up under two names. Returns null if ObjectDB is
            // not ready or neither name exists.
            return ObjectDB.instance.GetStatusEffect("Immobilized".GetStableHashCode())
                ?? ObjectDB.instance.GetStatusEffect("SE_Immobilized".GetStableHashCode());
        }
    }

    /// <summary>
    /// Status effect on a bound target. It blocks horizontal movement for a lifetime set from the
    /// target's mass and quality. Every DamageInterval seconds of effect time it drains health that
    /// partly heals whoever applied it.
    /// </summary>
    internal sealed class SE_NidhoggBound : StatusEffect
    {
        internal const string EffectName = "SE_Wings_Nidhogg_Bound";
        /// <summary>
        /// Stable hash under which the effect is registered and looked up by hits, SEMan and the
        /// CanMove patch.
        /// </summary>
        internal static readonly int EffectHash = EffectName.GetStableHashCode();
        private const float DamageInterval = 1f;
        private Character _attacker;
        /// <summary>
        /// Effect time, compared with m_time, at which the next drain tick is due. Starting it at 1
        /// puts the first tick one second in.
        /// </summary>
        private float _nextDamageAt;
        private int _quality = 1;
        private NidhoggBindVfx _tendrilVfx;
        /// <summary>
        /// Per-renderer material copies made while recolouring, kept so Stop can destroy them.
        /// </summary>
        private readonly List<Material> _recoloredMaterials = new List<Material>();

        public override void Setup(Character character)
        {
            base.Setup(character);
            RecolorVanillaRoots();
            _nextDamageAt = DamageInterval;
        }

        public override void SetAttacker(Character attacker)
        {
            _attacker = attacker;

            if (m_character != null && attacker != null)
            {
                Vector3 pull = m_character.GetCenterPoint() - attacker.GetCenterPoint();
                // Staggers the target along the direction from attacker to target, or along the
                // attacker's facing when the two centers coincide.
                pull = pull.sqrMagnitude < 0.001f ? attacker.transform.forward : pull.normalized;
                m_character.Stagger(pull);
            }
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            _quality = Mathf.Clamp(itemLevel, 1, 4);
            // Duration comes from NidhoggBindDurationForMass, and a mass of 10 is used when no
            // character is attached.
            float mass = m_character != null ? CreatureWeightRules.EffectiveMass(m_character) : 10f;
            m_ttl = WingAbilityProgression.NidhoggBindDurationForMass(mass, _quality);
            _nextDamageAt = DamageInterval;

            // Re-levelling stops the old tendrils before attaching new ones for the new lifetime,
            // so visuals do not stack.
            if (_tendrilVfx != null)
            {
                _tendrilVfx.StopNow();
            }
            _tendrilVfx = NidhoggBindVfx.Attach(m_character, m_ttl);
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Once the attacker is dead or gone the drain stops, but the bind itself lasts until
            // its lifetime ends.
            if (m_character == null || m_character.IsDead() || _attacker == null || _attacker.IsDead())
            {
                return;
            }

            // The small epsilon lets a tick due exactly on a whole second fire despite float
            // error. Only one tick runs per update, even if m_time passed several due times.
            if ((m_time + 0.0001f) >= _nextDamageAt)
            {
                _nextDamageAt += DamageInterval;
                ApplyDrainTick();
            }
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            speed = 0f;
        }

        /// <summary>
        /// Only horizontal walking velocity is cleared, so vertical motion such as falling
        /// continues.
        /// </summary>
        public override void ModifyWalkVelocity(ref Vector3 velocity)
        {
            velocity.x = 0f;
            velocity.z = 0f;
        }

        public override void Stop()
        {
            if (_tendrilVfx != null)
            {
                _tendrilVfx.StopNow();
            }
            _tendrilVfx = null;
            // The per-renderer copies made by the recolour are freed with the roots.
            foreach (Material material in _recoloredMaterials) Destroy(material);
            _recoloredMaterials.Clear();
            base.Stop();
        }

        public override void OnDestroy()
        {
            if (_tendrilVfx != null)
            {
                _tendrilVfx.StopNow();
            }
            _tendrilVfx = null;
            base.OnDestroy();
        }

        private void ApplyDrainTick()
        {
            float healingMultiplier = WingAbilityProgression.NidhoggHealingMultiplier(_quality);
            // Damage is the configured per-second amount, with negatives treated as zero, times
            // the quality multiplier, capped at the target's health: 10 × 1.5 against 12 health
            // gives 12.
            float damage = Mathf.Min(m_character.GetHealth(), Mathf.Max(0f, WingsOfTheForgottenGods.Config.WingConfig.NidhoggTentacleDamagePerSecond.Value) * healingMultiplier);
            if (damage <= 0f)
            {
                return;
            }

            Vector3 direction = m_character.GetCenterPoint() - _attacker.GetCenterPoint();
            direction = direction.sqrMagnitude < 0.001f ? _attacker.transform.forward : direction.normalized;
            HitData hit = new HitData
            {
                m_point = m_character.GetCenterPoint(),
                m_dir = direction,
                m_skill = Skills.SkillType.BloodMagic,
                m_skillLevel = _attacker is Player player ? player.GetSkillLevel(Skills.SkillType.BloodMagic) : 0f,
                m_skillRaiseAmount = 0f,
                m_itemLevel = (short)_quality,
                m_blockable = false,
                m_dodgeable = false,
                m_hitType = HitData.HitType.PlayerHit
            };
            hit.m_damage.m_damage = damage;
            hit.SetAttacker(_attacker);
            // Lets the attacker's status effects modify the hit as a Blood Magic attack before it
            // is applied.
            _attacker.GetSEMan()?.ModifyAttack(Skills.SkillType.BloodMagic, ref hit);
            // The heal basis is the modified total before Damage runs, again capped at the
            // target's current health.
            float appliedDamage = Mathf.Min(m_character.GetHealth(), hit.GetTotalDamage());
            m_character.Damage(hit);
            float healingRatio = Mathf.Clamp01(WingsOfTheForgottenGods.Config.WingConfig.NidhoggTentacleHealingFraction.Value);
            // Heals the clamped fraction of that basis; 12 damage at a fraction of 0.5 heals 6.
            _attacker.Heal(appliedDamage * healingRatio, true);
        }

        private void RecolorVanillaRoots()
        {
            // There is nothing to recolour when no start effect instances exist.
            if (m_startEffectInstances == null)
            {
                return;
            }

            Color baseColor = new Color(0.020f, 0.001f, 0.002f, 1f);
            Color emission = new Color(0.340f, 0.006f, 0.012f, 1f);
            for (int i = 0; i < m_startEffectInstances.Length; i++)
            {
                GameObject instance = m_startEffectInstances[i];
                if (instance == null)
                {
                    continue;
                }

                foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>(true))
                {
                    // Reading Renderer.materials gives per-renderer copies. The recolour therefore
                    // touches only this effect's roots, and each copy is destroyed later.
                    foreach (Material material in renderer.materials)
                    {
                        if (material == null)
                        {
                            continue;
                        }

                        _recoloredMaterials.Add(material);
                        if (material.HasProperty("_Color")) material.SetColor("_Color", baseColor);
                        if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", baseColor);
                        if (material.HasProperty("_EmissionColor"))
                        {
                            material.EnableKeyword("_EMISSION");
                            material.SetColor("_EmissionColor", emission);
                        }
                    }
                }
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Character), "CanMove")]
    internal static class NidhoggBoundCanMovePatch
    {
        /// <summary>
        /// Forces CanMove to false for any character carrying the bound effect, on top of the speed
        /// and velocity overrides.
        /// </summary>
        private static void Postfix(Character __instance, ref bool __result)
        {
            if (__instance != null && __instance.GetSEMan() != null && __instance.GetSEMan().HaveStatusEffect(SE_NidhoggBound.EffectHash))
            {
                __result = false;
            }
        }
    }
}
