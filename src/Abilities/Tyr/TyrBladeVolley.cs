/*
 * Runs a hold-and-release knife volley for the Tyr wing. TryActivate spends stamina, starts an
 * ability attack and stores a PendingVolley for the player. Tick then follows the held input every
 * frame and fires once the animation's release event arrives, or after a timeout that starts when
 * the input is released. Fire spawns one game projectile per knife from a blackmetal bolt's attack
 * data, hides the bolt's own renderers, attaches a custom visual and fans the directions around
 * the aim. Static per-player dictionaries hold cooldowns, pending volleys and a reference forward
 * direction used to pick a wing side, and a single shared flag and base FOV drive the aim zoom.
 */
using System.Collections.Generic;
using UnityEngine;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Visuals;

namespace WingsOfTheForgottenGods.Abilities.Tyr
{
    internal static class TyrBladeVolley
    {
        private const string DamageSourcePrefab = "BoltBlackmetal";
        private const float StaminaCost = 20f;
        private const float Cooldown = 10f;
        /// <summary>
        /// Each held frame renews the ability lock for this long, so the lock lapses shortly after
        /// held input stops being seen.
        /// </summary>
        private const float HeldAbilityLockRefresh = 0.15f;
        /// <summary>
        /// Focus reaches full strength after 0.48 seconds of holding, which narrows the camera FOV
        /// to 78% of its base, eased with an inertia of 0.16.
        /// </summary>
        private const float AimFocusDuration = 0.48f;
        private const float AimCameraFovScale = 0.78f;
        private const float AimCameraFovInertia = 0.16f;
        // Normal aiming waits until the player releases the input.
        // This value is only a safety timeout if a focused action prevents that event.
        private const float ReleaseFailsafeSeconds = 1.5f;
        private const float MinimumProjectileSpeed = 60f;
        private const string ProjectileVisualPrefab = "tyr_blade_projectile_visual";
        private const string ReleaseVisualPrefab = "tyr_blade_release_vfx";

        /// <summary>
        /// Time.time of each player's last fired volley. Entries are written only while ability
        /// cooldowns are enabled.
        /// </summary>
        private static readonly Dictionary<Player, float> LastVolleyTimes = new Dictionary<Player, float>();
        private static readonly Dictionary<Player, PendingVolley> PendingVolleys = new Dictionary<Player, PendingVolley>();
        /// <summary>
        /// Flattened and normalized body forward, captured while the player stands still and is not
        /// aiming. TryActivate compares the aim against it to choose a wing.
        /// </summary>
        private static readonly Dictionary<Player, Vector3> AimReferenceDirections = new Dictionary<Player, Vector3>();

        /// <summary>
        /// Holds one volley's state from activation until Fire. Knife count, damage multiplier and
        /// wing item are fixed at activation, while AimDirection keeps following the camera as long
        /// as the input is held.
        /// </summary>
        private sealed class PendingVolley
        {
            internal readonly bool LeftWing;
            internal readonly int KnifeCount;
            internal readonly ItemDrop.ItemData WingItem;
            internal readonly float DamageMultiplier;
            internal readonly float AimStartedAt;
            internal bool InputHeld = true;
            internal bool HoldPoseReached;
            /// <summary>
            /// A value of -1 means the input has not been released yet. It is set once, on the
            /// first Tick after the input stops being held.
            /// </summary>
            internal float ReleasedAt = -1f;
            internal bool ReleaseEventReached;
            internal Vector3 AimDirection;

            internal PendingVolley(bool leftWing, int knifeCount, ItemDrop.ItemData wingItem,
                float damageMultiplier, Vector3 aimDirection)
            {
                LeftWing = leftWing;
                KnifeCount = knifeCount;
                WingItem = wingItem;
                DamageMultiplier = damageMultiplier;
                AimStartedAt = Time.time;
                AimDirection = aimDirection;
            }
        }

        /// <summary>
        /// Returns 0 when cooldowns are disabled or no volley has been recorded. Example: a volley
        /// fired at 100 s, checked at 103 s, leaves 10 - 3 = 7 seconds.
        /// </summary>
        internal static float GetCooldownRemaining(Player player)
        {
            if (!WingFlightRuntime.AbilityCooldownsEnabled)
            {
                return 0f;
            }
            if (player == null || !LastVolleyTimes.TryGetValue(player, out float last))
            {
                return 0f;
            }
            return Mathf.Max(0f, Cooldown - (Time.time - last));
        }

        internal static void ResetCooldown(Player player)
        {
            if (player != null)
            {
                LastVolleyTimes.Remove(player);
            }
        }

        internal static bool IsAiming(Player player)
        {
            return player != null && PendingVolleys.ContainsKey(player);
        }

        internal static float GetAimFocus(Player player)
        {
            // Focus is 0 unless a volley is pending and the input is still held, so releasing the
            // input drops the zoom at once.
            if (player == null || !PendingVolleys.TryGetValue(player, out PendingVolley pending) || !pending.InputHeld)
            {
                return 0f;
            }
            return AimFocusFromElapsed(Time.time - pending.AimStartedAt);
        }

        internal static float AimFocusFromElapsed(float elapsed)
        {
            // Clamps elapsed / 0.48 to the range 0..1 and eases it. Example: 0.24 s gives t = 0.5,
            // and SmoothStep returns 0.5; from 0.48 s onward the focus stays at 1.
            return Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / AimFocusDuration));
        }

        internal static float AimCameraFov(float baseFov, float focus)
        {
            // At full focus, a base FOV of 65 becomes 65 × 0.78 = 50.7. A focus value outside 0..1
            // is clamped first.
            return Mathf.Lerp(baseFov, baseFov * AimCameraFovScale, Mathf.Clamp01(focus));
        }

        internal static void UpdateAimCamera(GameCamera camera, Player player)
        {
            if (camera == null)
            {
                return;
            }

            float focus = GetAimFocus(player);
            if (focus > 0f)
            {
                // The base FOV is captured only on the first focused frame, so later frames lerp
                // from the original value rather than the already narrowed one. Mathf.Max keeps
                // the base at least 1.
                if (!_aimCameraActive)
                {
                    _aimCameraActive = true;
                    _aimCameraBaseFov = Mathf.Max(1f, camera.m_fov);
                }
                camera.SetTempFOV(AimCameraFov(_aimCameraBaseFov, focus), AimCameraFovInertia);
            }
            else
            {
                ResetAimCamera(camera);
            }
        }

        /// <summary>
        /// These two fields are shared by every player, not kept per player. They describe
        /// whichever camera UpdateAimCamera last adjusted.
        /// </summary>
        private static bool _aimCameraActive;
        private static float _aimCameraBaseFov;

        internal static float DamageMultiplierForQuality(int quality)
        {
            return WingAbilityProgression.TyrDamageMultiplier(quality);
        }

        internal static int KnifeCountForQuality(int quality)
        {
            return WingAbilityProgression.TyrKnifeCount(quality);
        }

        internal static float FanYawDegrees(int index, int knifeCount)
        {
            return WingAbilityProgression.TyrFanYawDegrees(index, knifeCount);
        }

        /// <summary>
        /// Both vectors are flattened onto the plane whose normal is up, and near-zero inputs
        /// choose the right wing. Left is chosen only when the aim's dot product with the
        /// reference's right is below -0.08, roughly 4.6 degrees to the left, so a nearly straight
        /// aim stays on the right.
        /// </summary>
        internal static bool SelectLeftWing(Vector3 aimDirection, Vector3 referenceForward, Vector3 up)
        {
            Vector3 aim = Vector3.ProjectOnPlane(aimDirection, up);
            Vector3 reference = Vector3.ProjectOnPlane(referenceForward, up);
            if (aim.sqrMagnitude < 0.0001f || reference.sqrMagnitude < 0.0001f)
            {
                return false;
            }

            aim.Normalize();
            reference.Normalize();
            Vector3 referenceRight = Vector3.Cross(up, reference).normalized;
            return Vector3.Dot(aim, referenceRight) < -0.08f;
        }

        /// <summary>
        /// Checks run in this order: valid arguments and Tyr ability, no pending volley and no
        /// cooldown, enough stamina, then acceptance by the flight machine. Stamina is spent only
        /// after every check passes, so a refused activation costs nothing.
        /// </summary>
        internal static bool TryActivate(Player player, WingDefinition definition, ItemDrop.ItemData wingItem,
            WingFlightMachine machine, WingVisualController visual)
        {
            if (player == null || definition == null || wingItem == null || machine == null || visual == null ||
                definition.AbilityKind != WingAbilityKind.Tyr)
            {
                return false;
            }
            if (PendingVolleys.ContainsKey(player) || GetCooldownRemaining(player) > 0f)
            {
                return false;
            }
            if (!player.HaveStamina(StaminaCost))
            {
                return false;
            }

            Vector3 aimDirection = ResolveAimDirection(player);
            // Falls back to the body forward when no reference has been captured for this player,
            // for example right after Cancel.
            Vector3 referenceForward = AimReferenceDirections.TryGetValue(player, out Vector3 reference)
                ? reference
                : player.transform.forward;
            bool leftWing = SelectLeftWing(aimDirection, referenceForward, player.transform.up);
            // Airborne means not grounded, not swimming and not in liquid. The visual uses it to
            // choose the attack pose.
            bool airborne = !player.IsOnGround() && !player.IsSwimming() && !player.InLiquid();

            if (!machine.BeginAbilityAttack(player, visual, WingVisualController.BladeAttackDuration))
            {
                return false;
            }

            player.UseStamina(StaminaCost);
            PendingVolleys[player] = new PendingVolley(leftWing, KnifeCountForQuality(wingItem.m_quality),
                wingItem, DamageMultiplierForQuality(wingItem.m_quality), aimDirection);
            TurnBodyTowardAim(player);
            visual.RequestBladeAttack(leftWing, airborne);
            return true;
        }

        internal static void Tick(Player player, WingFlightMachine machine, WingVisualController visual)
        {
            if (player == null || machine == null || visual == null)
            {
                return;
            }
            if (!PendingVolleys.TryGetValue(player, out PendingVolley pending))
            {
                // The reference is for the next volley. Never replace it during the
                // current held action, or the captured projectile directions become stale.
                RefreshAimReference(player);
                return;
            }

            // Only the player who currently owns WingInput can keep a volley held. For any other
            // player this is false, so their pending volley goes straight into the release path.
            bool localHolder = WingInput.Owner == player && WingInput.SecondaryAttackHeld;
            if (localHolder)
            {
                pending.AimDirection = ResolveAimDirection(player);
                TurnBodyTowardAim(player);
                pending.InputHeld = true;
                machine.KeepAbilityLocked(HeldAbilityLockRefresh);
                // The hold pose is remembered once it is reached, so the release below still
                // extends the lock even if the release call reports false.
                if (visual.SetBladeAttackHeld(true))
                {
                    pending.HoldPoseReached = true;
                }
                return;
            }

            // wasHeld is true only on the first frame after release, so the release lock extension
            // runs once.
            bool wasHeld = pending.InputHeld;
            pending.InputHeld = false;
            if (pending.ReleasedAt < 0f)
            {
                pending.ReleasedAt = Time.time;
            }
            bool releasable = visual.SetBladeAttackHeld(false);

            if (wasHeld && (releasable || pending.HoldPoseReached))
            {
                machine.KeepAbilityLocked(WingVisualController.BladeAttackReleaseDuration);
            }

            // Fires when Release recorded the event while the input was still held, or 1.5 seconds
            // after release. Example: released at 10.0 s with no event, the volley fires on the
            // first Tick at or after 11.5 s.
            if (pending.ReleaseEventReached || Time.time - pending.ReleasedAt >= ReleaseFailsafeSeconds)
            {
                if (!pending.ReleaseEventReached)
                {
                    ModLog.Warning("Tyr volley release event was missed; firing through the safety timeout");
                }
                Fire(player, pending, visual);
            }
        }

        /// <summary>
        /// Handles the animation release event. It acts only for the local player's pending volley
        /// and only for the side that matches the chosen wing, so the other wing's event is
        /// ignored.
        /// </summary>
        internal static void Release(Player player, string side, WingVisualController visual)
        {
            if (player == null || player != Player.m_localPlayer || visual == null)
            {
                return;
            }
            if (!PendingVolleys.TryGetValue(player, out PendingVolley pending))
            {
                return;
            }

            bool leftRelease = side == "L";
            if (leftRelease != pending.LeftWing)
            {
                return;
            }

            // While the input is still held the event is only recorded, and Tick fires the volley
            // after release without waiting for the timeout.
            if (pending.InputHeld)
            {
                pending.ReleaseEventReached = true;
                return;
            }

            Fire(player, pending, visual);
        }

        /// <summary>
        /// Clears both the pending volley and the aim reference, so the next activation uses the
        /// body forward until a new reference is captured. The camera reset always targets
        /// GameCamera.instance.
        /// </summary>
        internal static void Cancel(Player player, WingVisualController visual)
        {
            if (player != null)
            {
                PendingVolleys.Remove(player);
                AimReferenceDirections.Remove(player);
            }
            ResetAimCamera(GameCamera.instance);
            visual?.CompleteBladeAttack();
        }

        private static void ResetAimCamera(GameCamera camera)
        {
            if (!_aimCameraActive)
            {
                return;
            }

            camera?.ResetTempFOV();
            _aimCameraActive = false;
            _aimCameraBaseFov = 0f;
        }

        private static void RefreshAimReference(Player player)
        {
            Vector3 up = player.transform.up;
            // A reference is captured only while the flattened move direction has a squared length
            // of at most 0.01. While the player moves, the previous reference is kept.
            Vector3 move = Vector3.ProjectOnPlane(player.GetMoveDir(), up);
            if (move.sqrMagnitude > 0.01f)
            {
                return;
            }
            Vector3 forward = Vector3.ProjectOnPlane(player.transform.forward, up);
            if (forward.sqrMagnitude > 0.0001f)
            {
                AimReferenceDirections[player] = forward.normalized;
            }
        }

        private static void Fire(Player player, PendingVolley pending, WingVisualController visual)
        {
            // The volley is removed and the animation completed before the projectile lookup, so a
            // failed lookup still ends the volley with stamina spent and the cooldown recorded.
            PendingVolleys.Remove(player);
            visual.CompleteBladeAttack();
            if (WingFlightRuntime.AbilityCooldownsEnabled)
            {
                LastVolleyTimes[player] = Time.time;
            }
            TurnBodyTowardAim(player);

            // The knives borrow the projectile prefab and attack data from the bolt item's own
            // attack.
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(DamageSourcePrefab) : null;
            ItemDrop itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            ItemDrop.ItemData ammo = itemDrop?.m_itemData;
            GameObject projectilePrefab = ammo?.m_shared?.m_attack?.m_attackProjectile;
            if (projectilePrefab == null)
            {
                ModLog.Error("Tyr volley cannot resolve BoltBlackmetal projectile");
                return;
            }

            Vector3 baseAim = pending.AimDirection.sqrMagnitude > 0.0001f
                ? pending.AimDirection.normalized
                : ResolveAimDirection(player);
            // Speed is the bolt's projectile velocity, but never below 60.
            float projectileSpeed = Mathf.Max(MinimumProjectileSpeed, ammo.m_shared.m_attack.m_projectileVel);
            // The skill factor and skill level are sampled once per volley, so every knife shares
            // the same random roll.
            float skillFactor = player.GetRandomSkillFactor(Skills.SkillType.Knives);
            float skillLevel = player.GetSkillLevel(Skills.SkillType.Knives);
            GameObject projectileVisualPrefab = WingAssetBundle.LoadPrefab(ProjectileVisualPrefab);
            GameObject releaseVisualPrefab = WingAssetBundle.LoadPrefab(ReleaseVisualPrefab);

            for (int knifeIndex = 0; knifeIndex < pending.KnifeCount; knifeIndex++)
            {
                if (!visual.TryGetBladeLaunchPosition(pending.LeftWing, knifeIndex, pending.KnifeCount,
                    out Vector3 anchor))
                {
                    // Fallback spread used when the visual gives no launch point. lateral runs
                    // from -0.5 to 0.5 (3 knives give -0.5, 0, 0.5), which places knives up to
                    // 0.75 units to either side of a point 0.6 above the body centre.
                    float lateral = pending.KnifeCount > 1
                        ? (knifeIndex / (float)(pending.KnifeCount - 1)) - 0.5f : 0f;
                    anchor = player.GetCenterPoint() + Vector3.up * 0.6f + player.transform.right * lateral * 1.5f;
                }

                // Each knife's yaw offset rotates the base aim around world up, which forms the
                // fan.
                Vector3 direction = (Quaternion.AngleAxis(FanYawDegrees(knifeIndex, pending.KnifeCount),
                    Vector3.up) * baseAim).normalized;
                Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

                if (releaseVisualPrefab != null)
                {
                    Object.Destroy(Object.Instantiate(releaseVisualPrefab, anchor, rotation), 1.2f);
                }

                GameObject instance = Object.Instantiate(projectilePrefab, anchor, rotation);
                Projectile projectile = instance.GetComponent<Projectile>();
                // Any instance without a Projectile that implements IProjectile is destroyed and
                // skipped, so fewer than KnifeCount knives may fly.
                if (!(projectile is IProjectile projectileInterface))
                {
                    Object.Destroy(instance);
                    continue;
                }

                // The bolt's renderers are hidden before the custom visual is attached, so the new
                // visual's renderers stay enabled.
                HideDamageSourceVisual(instance, projectile);
                if (projectileVisualPrefab != null)
                {
                    GameObject visualInstance = Object.Instantiate(projectileVisualPrefab, instance.transform, false);
                    visualInstance.name = ProjectileVisualPrefab;
                    visualInstance.transform.localPosition = Vector3.zero;
                    // Rolls each knife's visual around its flight axis by an even share of 360
                    // degrees; 4 knives get 0, 90, 180 and 270.
                    visualInstance.transform.localRotation = Quaternion.Euler(0f, 0f,
                        knifeIndex * 360f / pending.KnifeCount);
                }

                HitData hit = BuildHit(player, pending.WingItem, ammo, skillFactor, skillLevel,
                    pending.DamageMultiplier, direction);
                // Velocity is the fanned direction times the projectile speed. The wing item and
                // the bolt ammo are passed together to the projectile.
                projectileInterface.Setup(player, direction * projectileSpeed, ammo.m_shared.m_attack.m_attackHitNoise,
                    hit, pending.WingItem, ammo);
            }
        }

        private static HitData BuildHit(Player player, ItemDrop.ItemData wingItem, ItemDrop.ItemData ammo,
            float skillFactor, float skillLevel, float damageMultiplier, Vector3 direction)
        {
            // Damage starts from the bolt's own damage. Slash and pierce are then rebalanced,
            // everything is scaled by the quality multiplier and the skill factor, and the
            // attacker's status effects adjust the result last. The wing item supplies the item
            // level and world level.
            HitData hit = new HitData
            {
                m_damage = ammo.GetDamage(),
                m_pushForce = ammo.m_shared.m_attackForce * skillFactor,
                m_backstabBonus = ammo.m_shared.m_backstabBonus,
                m_dodgeable = ammo.m_shared.m_dodgeable,
                m_blockable = ammo.m_shared.m_blockable,
                m_skill = Skills.SkillType.Knives,
                m_skillLevel = skillLevel,
                m_skillRaiseAmount = 1f,
                m_itemLevel = (short)wingItem.m_quality,
                m_itemWorldLevel = (byte)wingItem.m_worldLevel,
                m_dir = direction,
                m_hitType = HitData.HitType.PlayerHit
            };
            SplitBladePhysicalDamage(ref hit.m_damage);
            hit.m_damage.Modify(damageMultiplier);
            hit.m_damage.Modify(skillFactor);
            hit.SetAttacker(player);
            player.GetSEMan().ModifyAttack(Skills.SkillType.Knives, ref hit);
            return hit;
        }

        internal static void SplitBladePhysicalDamage(ref HitData.DamageTypes damage)
        {
            // Sums slash and pierce and splits the total evenly, with pierce taking any remainder.
            // Example: slash 0 and pierce 50 become 25 and 25; other damage types are left
            // untouched.
            float original = damage.m_slash + damage.m_pierce;
            damage.m_slash = original * 0.5f;
            damage.m_pierce = original - damage.m_slash;
        }

        private static Vector3 ResolveAimDirection(Player player)
        {
            // Uses the eye transform's forward when there is one, otherwise GetAimDir from the eye
            // point. A near-zero result falls back to the body forward.
            Vector3 direction = player.m_eye != null ? player.m_eye.forward : player.GetAimDir(player.GetEyePoint());
            if (direction.sqrMagnitude < 0.0001f)
            {
                direction = player.transform.forward;
            }
            return direction.normalized;
        }

        private static void HideDamageSourceVisual(GameObject projectileObject, Projectile projectile)
        {
            // First deactivates a separate visual object, then disables every renderer under the
            // projectile, including inactive ones. Only rendering is switched off.
            if (projectile != null && projectile.m_visual != null && projectile.m_visual != projectileObject)
            {
                projectile.m_visual.SetActive(false);
            }
            Renderer[] renderers = projectileObject.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }

        private static void TurnBodyTowardAim(Player player)
        {
            player.FaceLookDirection();
        }
    }
}
