/*
 * Holds one wing flight session for the local player in static fields, and routes game hooks to
 * that session's flight machine, visuals and abilities. Sync checks equipment, publishes it to the
 * network, and builds or tears down the machine and visual controller. FrameTick refreshes
 * WingInput, runs the active ability's tick and then advances the machine. The other hooks read
 * the same owner, definition and machine to change movement, camera, bow, attack and stamina
 * behaviour. Until Sync has set an owner, they do nothing or return false. WingStamina charges
 * stamina for powered flight once per accumulated second.
 */
using System;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Abilities.Nidhogg;
using WingsOfTheForgottenGods.Abilities.Tyr;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Network;
using WingsOfTheForgottenGods.Visuals;

namespace WingsOfTheForgottenGods.Flight
{
    internal static class WingFlightRuntime
    {
        /// <summary>
        /// Set only by Sync to the local player, and cleared by Clear; almost every hook compares
        /// against it, so calls for other players do nothing.
        /// </summary>
        private static Player _owner;
        private static WingDefinition _definition;
        private static WingVisualController _visual;
        private static WingFlightMachine _machine;
        private static ItemDrop.ItemData _equippedItem;
        /// <summary>
        /// Clear sets this to 0, while Sync always stores at least 1, so the next equip after a
        /// Clear never matches and the session is rebuilt.
        /// </summary>
        private static int _quality;
        /// <summary>
        /// Non-null only between BeginAirborneBowUpdate and EndAirborneBowUpdate.
        /// </summary>
        private static Player _airborneBowUpdateOwner;
        internal static bool AbilityCooldownsEnabled { get; private set; } = true;

        internal static void Sync(Player player)
        {
            if (player == null || player != Player.m_localPlayer) { Clear(); return; }
            bool equipped = WingItemRegistry.IsEquipped(player, out WingDefinition definition, out ItemDrop.ItemData item);
            // Equipment is published before the dead or teleport check, so the network state still
            // shows the wings while the local session is cleared.
            WingNetworkState.PublishEquipment(player, equipped ? definition : null);
            if (player.IsDead() || player.IsTeleporting() || !equipped) { Clear(); return; }

            // A missing item counts as quality 1.
            int quality = item != null ? item.m_quality : 1;
            // Rebuilds on any change of owner, wing, quality or a missing visual; for example,
            // going from quality 2 to 3 builds a new machine with the new quality.
            if (_owner != player || _definition != definition || _quality != quality || _visual == null)
            {
                Clear();
                _owner = player; _definition = definition; _equippedItem = item; _quality = quality;
                NidhoggImmunity.RemoveExistingTar(player);
                _machine = new WingFlightMachine(definition, quality);
                _visual = new WingVisualController();
                // If the visual cannot be created, the whole session is cleared, so a machine
                // never runs without its visual.
                if (!_visual.Create(player, definition)) { Clear(); return; }
                _machine.Reset(_visual);
            }
            // Runs on every Sync, not only after a rebuild.
            _visual.RefreshAnchor();
        }

        internal static void FrameTick(Player player, float dt)
        {
            // Does nothing for other players or before Sync has built a session.
            if (player != _owner || _machine == null || _visual == null) return;
            // While dead, teleporting or attached, the Tyr volley is cancelled and the machine
            // reset each frame instead of ticked, so no flight state carries over.
            if (player.IsDead() || player.IsTeleporting() || player.IsAttached() || player.IsAttachedToShip())
            {
                TyrBladeVolley.Cancel(player, _visual);
                _machine.Reset(_visual);
                return;
            }
            // Input is refreshed first, so the ability tick and the machine tick both read this
            // frame's buttons.
            WingInput.Refresh(player);
            if (_definition != null && _definition.AbilityKind == WingAbilityKind.Tyr)
                TyrBladeVolley.Tick(player, _machine, _visual);
            else if (_definition != null && _definition.AbilityKind == WingAbilityKind.Nidhogg)
                NidhoggTentacles.Tick(player, _machine, _visual);
            _machine.Tick(player, _visual, dt);
        }

        internal static void ModifyWalkVelocity(Player player, ref UnityEngine.Vector3 velocity)
        {
            if (player != _owner || _machine == null || _visual == null) return;
            // Uses Unity's fixed timestep instead of taking a dt from the caller.
            _machine.ModifyWalkVelocity(player, _visual, ref velocity, UnityEngine.Time.fixedDeltaTime);
        }
        internal static void ModifySwimmingVelocity(Player player, float dt) { if (player == _owner && _machine != null) _machine.ModifySwimmingVelocity(player, dt); }
        internal static void OnAnimationImpulse(Player player, string kind, int authoredFrame) { if (player == _owner && _machine != null) _machine.OnAnimationImpulse(player, kind, authoredFrame); }
        internal static bool SuppressVanillaRunDrain(Player player) => player == _owner && _machine != null && WingFlightRules.SuppressVanillaRunDrain(_machine.State);
        /// <summary>
        /// True while an ability holds the machine's lock, or while the flight state rule blocks
        /// attacks.
        /// </summary>
        internal static bool BlocksAttacks(Player player) => player == _owner && _machine != null && (_machine.AbilityLocked || WingFlightRules.BlocksAttacks(_machine.State));

        internal static bool HandleSecondaryAttack(Player player)
        {
            // False means the wings did not take the secondary attack input.
            if (player == null || player != _owner || _definition == null || _equippedItem == null || _machine == null || _visual == null) return false;
            if (player.InPlaceMode()) return false;
            switch (_definition.AbilityKind)
            {
                // Each wing case returns true whether or not TryActivate actually fired.
                case WingAbilityKind.Hraesvelgr: HraesvelgrGust.TryActivate(player, _definition, _quality, _machine, _visual); return true;
                case WingAbilityKind.Tyr: TyrBladeVolley.TryActivate(player, _definition, _equippedItem, _machine, _visual); return true;
                case WingAbilityKind.Nidhogg: NidhoggTentacles.TryActivate(player, _definition, _quality, _machine, _visual); return true;
            }
            return false;
        }

        internal static void OnBladeRelease(Player player, string side)
        {
            if (player == _owner && _definition != null && _definition.AbilityKind == WingAbilityKind.Tyr) TyrBladeVolley.Release(player, side, _visual);
        }
        /// <summary>
        /// For Tyr and Nidhogg, Aiming takes priority over any cooldown; otherwise 3.2 seconds
        /// remaining gives Cooldown and 0 gives Ready.
        /// </summary>
        internal static WingAbilityDisplayState GetAbilityDisplayState(Player player, out float remaining)
        {
            remaining = 0f;
            if (player == null || player != _owner || _definition == null) return WingAbilityDisplayState.None;
            switch (_definition.AbilityKind)
            {
                case WingAbilityKind.Hraesvelgr:
                    remaining = HraesvelgrGust.GetCooldownRemaining(player);
                    break;
                case WingAbilityKind.Tyr:
                    if (TyrBladeVolley.IsAiming(player)) return WingAbilityDisplayState.Aiming;
                    remaining = TyrBladeVolley.GetCooldownRemaining(player);
                    break;
                case WingAbilityKind.Nidhogg:
                    if (NidhoggTentacles.IsCasting(player)) return WingAbilityDisplayState.Aiming;
                    remaining = NidhoggTentacles.GetCooldownRemaining(player);
                    break;
                default:
                    return WingAbilityDisplayState.None;
            }
            return remaining > 0f ? WingAbilityDisplayState.Cooldown : WingAbilityDisplayState.Ready;
        }
        internal static bool UsesAircraftControls(Player player) => player == _owner && _machine != null && _machine.UsesAircraftControls;
        internal static bool LocksAirborneBowHeading(Player player, bool attackHeld = false)
        {
            if (!AllowsAirborneBow(player)) return false;
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            // The heading is locked only for a bow-draw weapon, and only while attack is held, the
            // bow is being drawn or an attack is running.
            return weapon != null && weapon.m_shared.m_attack.m_bowDraw && (attackHeld || player.IsDrawingBow() || player.InAttack());
        }
        /// <summary>
        /// Bow use is allowed only in Glide and Climb.
        /// </summary>
        internal static bool AllowsAirborneBow(Player player)
            => player == _owner && _machine != null
                && (_machine.State == WingFlightState.Glide || _machine.State == WingFlightState.Climb);
        /// <summary>
        /// Begin and End bracket one bow update, and BypassesMinorActionForBow is true between
        /// them; End clears the mark only for the same player.
        /// </summary>
        internal static bool BeginAirborneBowUpdate(Player player, bool attackHeld)
        {
            if (!attackHeld || !AllowsAirborneBow(player)) return false;
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw) return false;
            _airborneBowUpdateOwner = player;
            return true;
        }
        internal static void EndAirborneBowUpdate(Player player)
        {
            if (_airborneBowUpdateOwner == player) _airborneBowUpdateOwner = null;
        }
        internal static bool BypassesMinorActionForBow(Player player)
            => player != null && player == _airborneBowUpdateOwner;
        internal static void AdjustFlightCamera(Player player, float dt, UnityEngine.Vector3 position, ref UnityEngine.Quaternion rotation)
        {
            if (player != _owner || _machine == null || !_machine.UsesFlightCamera) return;
            // Vector from the camera to a point above the player at the configured height, with
            // negative heights clamped to 0; for a height of 1.5, the camera turns toward the
            // player's position plus 1.5 up.
            UnityEngine.Vector3 target = player.transform.position + UnityEngine.Vector3.up * UnityEngine.Mathf.Max(0f, WingConfig.FlightCameraCenterHeight.Value) - position;
            // Skips when the camera is almost at that point, so LookRotation is never given a
            // near-zero vector.
            if (target.sqrMagnitude < 0.001f) return;
            UnityEngine.Quaternion look = UnityEngine.Quaternion.LookRotation(target.normalized, UnityEngine.Vector3.up);
            // Frame-rate independent smoothing: speed 5 and dt 0.02 give a blend of 1 - e^-0.1 ≈
            // 0.095 per frame, and a speed of 0 gives 0, which turns centering off.
            float blend = 1f - UnityEngine.Mathf.Exp(-UnityEngine.Mathf.Max(0f, WingConfig.FlightCameraCenteringSpeed.Value) * dt);
            rotation = UnityEngine.Quaternion.Slerp(rotation, look, blend);
        }
        internal static bool IsAirborneWithWings(Player player) => player != null && player == _owner && WingFlightRules.BlocksNaturalStaminaRegen(true, player.IsOnGround());
        internal static bool HasAbility(Player player, WingAbilityKind abilityKind)
        {
            // The owner uses its own definition; any other player is looked up in the catalog by
            // what the network says they have equipped.
            WingDefinition definition = player == _owner ? _definition : null;
            if (definition == null)
                foreach (WingDefinition candidate in WingCatalog.All)
                    if (candidate.AbilityKind == abilityKind && WingNetworkState.HasEquipped(player, candidate))
                    { definition = candidate; break; }
            // If the owner's wing is of another kind, this returns false without searching the
            // catalog.
            return definition != null && definition.AbilityKind == abilityKind;
        }

        /// <summary>
        /// Only Hraesvelgr wings, and only while in Glide or Climb.
        /// </summary>
        internal static bool HasAerialCombatDiscount(Player player)
            => player == _owner && _definition != null
                && _definition.AbilityKind == WingAbilityKind.Hraesvelgr && _machine != null
                && (_machine.State == WingFlightState.Glide || _machine.State == WingFlightState.Climb);
        /// <summary>
        /// Every toggle resets all three abilities' cooldowns, for the owner or else the local
        /// player, even when no session exists.
        /// </summary>
        internal static void SetAbilityCooldownsEnabled(bool enabled)
        {
            AbilityCooldownsEnabled = enabled;
            Player player = _owner ?? Player.m_localPlayer;
            if (player == null) return;
            HraesvelgrGust.ResetCooldown(player);
            TyrBladeVolley.ResetCooldown(player);
            NidhoggTentacles.ResetCooldown(player);
        }
        internal static string Describe(Player player) => _machine != null && player == _owner ? _machine.Describe(player) : "wings are not equipped";

        /// <summary>
        /// Abilities are cancelled and input cleared while _visual still exists, before the machine
        /// is reset and the visual destroyed; every step checks for null, so repeat calls do no
        /// harm.
        /// </summary>
        internal static void Clear()
        {
            if (_owner != null) { TyrBladeVolley.Cancel(_owner, _visual); NidhoggTentacles.Cancel(_owner, _visual); WingInput.Clear(_owner); }
            _machine?.Reset(_visual);
            _visual?.Destroy();
            _owner = null; _definition = null; _visual = null; _machine = null; _equippedItem = null; _quality = 0;
            _airborneBowUpdateOwner = null;
        }
    }

    internal static class WingInput
    {
        /// <summary>
        /// Last frame's jump state, kept for edge detection.
        /// </summary>
        private static bool _previousJumpHeld;
        internal static Player Owner { get; private set; }
        internal static UnityEngine.Vector3 MoveDirection { get; private set; }
        internal static UnityEngine.Vector2 AircraftAxes { get; private set; }
        internal static bool JumpHeld { get; private set; }
        internal static bool JumpPressed { get; private set; }
        internal static bool RunHeld { get; private set; }
        internal static bool SecondaryAttackHeld { get; private set; }
        internal static bool BoostHeld { get; private set; }
        internal static bool DiveHeld { get; private set; }

        internal static void Refresh(Player player)
        {
            Owner = player;
            JumpHeld = ZInput.GetButton("Jump") || ZInput.GetButton("JoyJump");
            // True only on the first frame of a hold: held, held gives true, then false.
            JumpPressed = JumpHeld && !_previousJumpHeld;
            _previousJumpHeld = JumpHeld;
            RunHeld = ZInput.GetButton("Run") || ZInput.GetButton("JoyRun");
            SecondaryAttackHeld = ZInput.GetButton("SecondaryAttack") || ZInput.GetButton("JoySecondaryAttack");
            MoveDirection = player.GetMoveDir();
            float turning = 0f, forwardInput = 0f;
            if (ZInput.GetButton("Left")) turning -= 1f;
            if (ZInput.GetButton("Right")) turning += 1f;
            if (ZInput.GetButton("Forward")) forwardInput += 1f;
            if (ZInput.GetButton("Backward")) forwardInput -= 1f;
            // Keys and stick are added together and then clamped; Left plus a stick X of 0.5 gives
            // -0.5.
            turning += ZInput.GetJoyLeftStickX();
            // The stick's Y axis is subtracted, so pushing the stick forward adds to forwardInput.
            forwardInput -= ZInput.GetJoyLeftStickY();
            // The second axis is always 0; forward and back input drives BoostHeld and DiveHeld
            // instead.
            AircraftAxes = new UnityEngine.Vector2(UnityEngine.Mathf.Clamp(turning, -1f, 1f), 0f);
            // A dead zone of 0.1 keeps stick drift from triggering boost or dive.
            BoostHeld = forwardInput > 0.1f;
            DiveHeld = forwardInput < -0.1f;
        }
        internal static void Clear(Player player)
        {
            // Only clears the state when called for the same player it was last refreshed for.
            if (Owner != player) return;
            Owner = null; MoveDirection = UnityEngine.Vector3.zero; AircraftAxes = UnityEngine.Vector2.zero;
            JumpHeld = JumpPressed = RunHeld = SecondaryAttackHeld = BoostHeld = DiveHeld = _previousJumpHeld = false;
        }
    }

    internal sealed class WingStamina
    {
        private WingFlightState _mode;
        private float _tickTimer;
        /// <summary>
        /// Comes from the wing definition at this quality, or 1 with no definition.
        /// </summary>
        private readonly float _wingMultiplier;

        internal WingStamina(WingDefinition definition, int quality)
        {
            _wingMultiplier = definition != null ? definition.PoweredStaminaMultiplier(quality) : 1f;
        }

        internal bool CanSustain(Player player, WingFlightState mode)
        {
            // Modes that are not powered can always be sustained.
            if (mode != WingFlightState.Climb && mode != WingFlightState.Takeoff
                && mode != WingFlightState.Flight) return true;
            // Powered modes need lift allowed by the equipment load, and more than 0.001 stamina.
            return EquipmentLoad.CanGenerateLift(player) && player.GetStamina() > 0.001f;
        }

        internal bool Tick(Player player, WingFlightState mode, float dt, bool boosted = false)
        {
            if (!CanSustain(player, mode)) return false;
            if (mode != WingFlightState.Climb && mode != WingFlightState.Takeoff
                && mode != WingFlightState.Flight)
            {
                // Outside powered modes, the timer restarts with the new mode.
                Reset(mode);
                return true;
            }
            // Takeoff is billed as Climb, so moving between takeoff and climb does not restart the
            // timer.
            WingFlightState drainMode = mode == WingFlightState.Takeoff
                ? WingFlightState.Climb : mode;

            // A mode change restarts the timer without adding this dt, so the first charge comes
            // after a full second in the new mode.
            if (_mode != drainMode) { _mode = drainMode; _tickTimer = 0f; }
            else _tickTimer += dt;

            // At most one charge per call, and the extra time carries over: a timer of 1.03
            // charges once and keeps 0.03.
            if (_tickTimer < 1f) return true;
            _tickTimer -= 1f;

            float perSecond = drainMode == WingFlightState.Flight
                ? WingConfig.FlightStaminaPerSecond.Value
                : WingConfig.ClimbStaminaPerSecond.Value;
            // Boosting doubles the drain only in Flight.
            if (drainMode == WingFlightState.Flight && boosted) perSecond *= 2f;
            // A negative config value is clamped to 0; a rate of 4 boosted to 8, times a wing
            // multiplier of 0.75 and a load of 1.2, charges 7.2.
            float amount = Math.Max(0f, perSecond) * _wingMultiplier
                * EquipmentLoad.StaminaMultiplier(player);
            // An infinite amount ends powered flight instead of being charged.
            if (float.IsInfinity(amount)) return false;
            player.UseStamina(amount);
            // Reports whether any stamina is left after the charge.
            return player.GetStamina() > 0.001f;
        }

        internal void Reset(WingFlightState mode = WingFlightState.Grounded) { _mode = mode; _tickTimer = 0f; }
    }
}
