/*
 * Runs a per-player wing flight state machine. Tick reads ground, liquid and input flags each
 * frame, advances its timers, picks among Grounded, Airborne, Takeoff, Glide, Climb and Flight,
 * charges wing stamina and sends state, attitude and flap requests to the visual controller.
 * ModifyWalkVelocity and ModifySwimmingVelocity then shape the player's velocity from the state
 * Tick left: powered flight goes through WingAerodynamics, and every other state goes through
 * WingFlightPhysics plus the tailwind hook. OnAnimationImpulse queues the takeoff lift, which
 * ModifyWalkVelocity spends within 0.8 seconds. An ability lock holds the wings in a fixed pose
 * until its timer runs out.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Visuals;

namespace WingsOfTheForgottenGods.Flight
{
    internal sealed class WingFlightMachine
    {
        /// <summary>
        /// While a ground jump is still rising faster than this, a held-jump takeoff waits for the
        /// apex (see WaitForJumpApex).
        /// </summary>
        private const float ApexVelocity = 1.5f;
        /// <summary>
        /// Tick leaves Takeoff only once _stateTime reaches this many seconds.
        /// </summary>
        private const float TakeoffClipSeconds = 0.5f;
        /// <summary>
        /// Only an animation impulse reported at this authored frame lifts the player off.
        /// </summary>
        private const int TakeoffImpulseFrame = 24;
        /// <summary>
        /// Until lift-off, a fall faster than -0.65 is pulled back toward -0.65 at 16 units/s². For
        /// example, -5 becomes -4.84 after a 0.01 s frame.
        /// </summary>
        private const float TakeoffArrestSpeed = -0.65f;
        private const float TakeoffArrestAcceleration = 16f;
        /// <summary>
        /// Player stamina spent once, at the moment a launch starts in liquid, on top of the wing
        /// stamina checks.
        /// </summary>
        private const float WaterLaunchStaminaCost = 15f;
        private readonly WingStamina _stamina;
        private readonly WingAerodynamics _aerodynamics = new WingAerodynamics();
        private readonly WingDefinition _definition;

        private WingFlightState _state;
        /// <summary>
        /// Starts true so the first airborne frame after construction is treated as leaving the
        /// ground and starts a fresh air phase.
        /// </summary>
        private bool _wasGrounded = true;
        /// <summary>
        /// True when the current air phase began on the ground rather than in liquid. Out of
        /// liquid, an undeployed wing can only take off in such a phase, and it also arms the apex
        /// wait.
        /// </summary>
        private bool _groundJumpCandidate;
        /// <summary>
        /// Limits the player to one takeoff per air phase. It is cleared only on landing, on
        /// submersion, by Reset, or when a water launch ends.
        /// </summary>
        private bool _takeoffUsed;
        private bool _waterLaunch;
        private bool _hasLiftedOff;
        private bool _takeoffImpulseConsumed;
        private bool _wingsDeployed;
        private bool _poweredFlightEngaged;
        private bool _wasBoostHeld;
        private float _stateTime;
        private float _jumpHeldTime;
        private float _fallingTime;
        private float _flightFlapTime;
        private float _idleFlightFlapTime;
        /// <summary>
        /// Target upward speed queued by the takeoff animation frame. A value of 0 or less means
        /// nothing is pending.
        /// </summary>
        private float _pendingVerticalVelocity;
        /// <summary>
        /// Time.time after which the queued impulse is dropped unused.
        /// </summary>
        private float _pendingImpulseExpiresAt;
        /// <summary>
        /// Vertical speed that ModifySwimmingVelocity ramps and forces while a water launch is in
        /// progress.
        /// </summary>
        private float _waterLaunchVelocity;
        /// <summary>
        /// Seconds of ability lock left. The timer only counts down in Tick, both on the ground and
        /// in the air.
        /// </summary>
        private float _abilityLockRemaining;

        internal WingFlightState State { get { return _state; } }
        internal float Airspeed { get { return _aerodynamics.Airspeed; } }
        internal float Pitch { get { return _aerodynamics.Pitch; } }
        internal float Bank { get { return _aerodynamics.Bank; } }
        internal bool AbilityLocked { get { return _abilityLockRemaining > 0f; } }

        internal WingFlightMachine(WingDefinition definition, int quality)
        {
            _definition = definition;
            _stamina = new WingStamina(definition, quality);
        }

        /// <summary>
        /// The same condition chooses WingAerodynamics in ModifyWalkVelocity and powered travel in
        /// Tick, so controls, camera and physics switch together.
        /// </summary>
        internal bool UsesAircraftControls { get { return _state == WingFlightState.Flight || (_state == WingFlightState.Climb && _poweredFlightEngaged); } }
        internal bool UsesFlightCamera { get { return UsesAircraftControls; } }

        /// <summary>
        /// Per-frame state update. It returns early on the ground and during an ability lock, so
        /// the stamina, flap and _wasBoostHeld steps at the end run only on free airborne frames.
        /// </summary>
        internal void Tick(Player player, WingVisualController visual, float dt)
        {
            bool inLiquid = player.IsSwimming();
            bool grounded = player.IsOnGround() && !inLiquid;
            Vector3 velocity = player.GetVelocity();
            // Input counts only when WingInput belongs to this player, so another player's keys
            // never drive this machine.
            bool jumpHeld = WingInput.Owner == player && WingInput.JumpHeld;
            bool runHeld = WingInput.Owner == player && WingInput.RunHeld;
            bool boostHeld = WingInput.Owner == player && WingInput.BoostHeld;
            // On the ground with a lock running, the lock counts down and ResetGrounded is
            // skipped, so the pose set by the ability stays in place. The visual returns to
            // Grounded on the frame the lock reaches zero.
            if (grounded && _abilityLockRemaining > 0f)
            {
                _abilityLockRemaining = Mathf.Max(0f, _abilityLockRemaining - dt);
                if (_abilityLockRemaining <= 0f) visual?.SetState(WingFlightState.Grounded, WingFlightState.Grounded, false);
                visual?.SetPoweredTravel(false);
                visual?.SetFlightAttitude(0f, 0f, false, dt);
                _wasGrounded = true;
                return;
            }
            if (grounded) { ResetGrounded(visual); _wasGrounded = true; return; }
            // First frame off the ground: a fresh air phase begins. Leaving straight into liquid
            // does not count as a ground jump.
            if (_wasGrounded)
            {
                _groundJumpCandidate = !inLiquid;
                _takeoffUsed = false;
                _waterLaunch = false;
                _jumpHeldTime = 0f;
                _fallingTime = 0f;
            }
            _wasGrounded = false;
            _stateTime += dt;
            _jumpHeldTime = jumpHeld ? _jumpHeldTime + dt : 0f;
            // Falling time grows only while the player sinks faster than 0.05 and resets to 0 on
            // any other frame.
            _fallingTime = velocity.y < -0.05f ? _fallingTime + dt : 0f;
            // An airborne lock forces Glide with powered flight off on every frame. It returns
            // before the stamina section, so the lock costs no wing stamina.
            if (_abilityLockRemaining > 0f)
            {
                _abilityLockRemaining = Mathf.Max(0f, _abilityLockRemaining - dt);
                _wingsDeployed = true;
                _poweredFlightEngaged = false;
                ChangeState(WingFlightState.Glide, visual);
                if (_abilityLockRemaining <= 0f) visual?.SetState(WingFlightState.Glide, WingFlightState.Glide, false);
                visual?.SetPoweredTravel(false);
                visual?.SetFlightAttitude(0f, 0f, false, dt);
                return;
            }
            // Hold the launch clip for half a second, then pick the next state.
            if (_state == WingFlightState.Takeoff)
            {
                // On land, the choice runs in order: Run with Flight stamina gives powered flight,
                // held Jump with Climb stamina gives Climb, and anything else gives Glide.
                if (_stateTime >= TakeoffClipSeconds)
                {
                    if (inLiquid)
                    {
                        // Stopping the press during water launch cancels the wing cleanly, without Glide.
                        if (jumpHeld && _stamina.CanSustain(player, WingFlightState.Climb)) ChangeState(WingFlightState.Takeoff, visual, true); // Fresh water bounce.
                        else { _takeoffUsed = false; _waterLaunch = false; ChangeState(WingFlightState.Grounded, visual); }
                    }
                    else
                    {
                        _wingsDeployed = true;
                        if (runHeld && _stamina.CanSustain(player, WingFlightState.Flight))
                        {
                            _poweredFlightEngaged = true;
                            ChangeState(WingFlightState.Flight, visual);
                            BeginPoweredFlight(player, visual, boostHeld);
                        }
                        else if (jumpHeld && _stamina.CanSustain(player, WingFlightState.Climb)) ChangeState(WingFlightState.Climb, visual);
                        else ChangeState(WingFlightState.Glide, visual);
                    }
                }
            }
            else
            {
                // Jump must have been held without a break for TakeoffHoldSeconds. A negative
                // setting is treated as 0.
                bool holdLaunch = jumpHeld && _jumpHeldTime >= Mathf.Max(0f, WingConfig.TakeoffHoldSeconds.Value);
                // For example, at vy 4 after a ground jump the takeoff waits, and it proceeds once
                // vy drops to 1.5 or lower.
                bool waitForApex = WingFlightRules.WaitForJumpApex(_groundJumpCandidate, _takeoffUsed, velocity.y, ApexVelocity);
                // Wings not yet out: a held launch takes priority over a jump tap, then over a
                // long enough fall, and liquid without a launch returns to Grounded.
                if (!_wingsDeployed)
                {
                    bool hasWaterLaunchStamina = !inLiquid || player.HaveStamina(WaterLaunchStaminaCost);
                    if (holdLaunch && !waitForApex && hasWaterLaunchStamina && _stamina.CanSustain(player, WingFlightState.Climb) && !_takeoffUsed && (_groundJumpCandidate || inLiquid))
                    {
                        _waterLaunch = inLiquid;
                        if (_waterLaunch) player.UseStamina(WaterLaunchStaminaCost);
                        // A water launch ramps from the current upward speed, and a downward speed
                        // is treated as 0.
                        _waterLaunchVelocity = Mathf.Max(0f, velocity.y);
                        _takeoffUsed = true;
                        ChangeState(WingFlightState.Takeoff, visual);
                        // The zero-elapsed stamina tick is made on entering Takeoff. Its result is
                        // not checked here; the dt tick further down can still drop the player to
                        // Glide this same frame.
                        _stamina.Tick(player, WingFlightState.Takeoff, 0f, false);
                    }
                    else if (!inLiquid && WingInput.Owner == player && WingInput.JumpPressed) { _wingsDeployed = true; ChangeState(WingFlightState.Glide, visual); }
                    else if (!inLiquid && _fallingTime >= Mathf.Max(0f, WingConfig.GlideDelaySeconds.Value)) { _wingsDeployed = true; ChangeState(WingFlightState.Glide, visual); }
                    else if (inLiquid) { _takeoffUsed = false; _waterLaunch = false; ChangeState(WingFlightState.Grounded, visual); }
                    else ChangeState(WingFlightState.Airborne, visual);
                }
                else if (inLiquid)
                {
                    // Submersion cancels glide and recovery. Resurfacing requires a fresh launch press.
                    _wingsDeployed = false;
                    _poweredFlightEngaged = false;
                    _takeoffUsed = false;
                    _waterLaunch = false;
                    ChangeState(WingFlightState.Grounded, visual);
                }
                else
                {
                    bool startedNewJump = false;
                    // A mid-air relaunch with wings already out needs the same hold and apex rules
                    // and must not have used this air phase's takeoff.
                    if (holdLaunch && !waitForApex && !_takeoffUsed && _stamina.CanSustain(player, WingFlightState.Climb))
                    {
                        _takeoffUsed = true;
                        _waterLaunch = false;
                        ChangeState(WingFlightState.Takeoff, visual);
                        _stamina.Tick(player, WingFlightState.Takeoff, 0f, false);
                        startedNewJump = true;
                    }
                    // This is true only on the frame powered flight switches from off to on, so
                    // BeginPoweredFlight runs once per engagement and not every frame Run is held.
                    bool enteredPoweredFlightThisFrame = false;
                    if (startedNewJump)
                    {
                        _poweredFlightEngaged = false;
                    }
                    else if (!runHeld)
                    {
                        _poweredFlightEngaged = false;
                    }
                    else if (_stamina.CanSustain(player, WingFlightState.Flight))
                    {
                        enteredPoweredFlightThisFrame = !_poweredFlightEngaged;
                        _poweredFlightEngaged = true;
                    }
                    else
                    {
                        // No stamina, no powered flight: hold-Run must never be a free dive brake.
                        _poweredFlightEngaged = false;
                    }

                    if (!startedNewJump)
                    {
                        if (runHeld && _poweredFlightEngaged)
                        {
                            ChangeState(WingFlightState.Flight, visual);
                            if (enteredPoweredFlightThisFrame) BeginPoweredFlight(player, visual, boostHeld);
                        }
                        else if (holdLaunch && _stamina.CanSustain(player, WingFlightState.Climb)) ChangeState(WingFlightState.Climb, visual);
                        else ChangeState(WingFlightState.Glide, visual);
                    }
                }
            }
            // Takeoff and Climb drain stamina over time. If the tick fails, the player drops to
            // Glide.
            if (_state == WingFlightState.Takeoff || _state == WingFlightState.Climb)
            {
                if (!_stamina.Tick(player, _state, dt, false))
                {
                    _poweredFlightEngaged = false;
                    ChangeState(WingFlightState.Glide, visual);
                }
            }

            // Flight stamina is charged with the boost flag, so boosting can cost more.
            if (_state == WingFlightState.Flight && !_stamina.Tick(player, _state, dt, boostHeld))
            {
                _poweredFlightEngaged = false;
                ChangeState(WingFlightState.Glide, visual);
            }
            // Computed after the stamina fallbacks so the visuals match the state that survived
            // this frame.
            bool poweredTravel = _state == WingFlightState.Flight || (_state == WingFlightState.Climb && _poweredFlightEngaged);
            if (_state == WingFlightState.Flight && boostHeld)
            {
                _idleFlightFlapTime = 0f;
                _flightFlapTime += dt;
                // Boost flaps at once when first held, then repeats on the interval while it stays held.
                if (!_wasBoostHeld || _flightFlapTime >= Mathf.Max(0.1f, WingConfig.FlightFlapInterval.Value))
                {
                    _flightFlapTime = 0f;
                    visual?.RequestFlightFlap();
                }
            }
            else if (_state == WingFlightState.Flight)
            {
                _flightFlapTime = 0f;
                _idleFlightFlapTime += dt;
                if (_idleFlightFlapTime >= Mathf.Max(1f, WingConfig.FlightIdleFlapInterval.Value))
                {
                    _idleFlightFlapTime = 0f;
                    visual?.RequestLightFlightFlap();
                }
            }
            else
            {
                _flightFlapTime = 0f;
                _idleFlightFlapTime = 0f;
            }
            visual?.SetPoweredTravel(poweredTravel);
            visual?.SetFlightAttitude(_aerodynamics.Pitch, _aerodynamics.Bank, poweredTravel, dt);
            // Stored last, so next frame's "first held" test compares against this frame.
            _wasBoostHeld = boostHeld;
        }

        /// <summary>
        /// Applies the pending takeoff impulse, then the pre-lift-off fall arrest, then either
        /// aerodynamics or the unpowered physics. The aerodynamics path returns early, so it skips
        /// both WingFlightPhysics and the tailwind.
        /// </summary>
        internal void ModifyWalkVelocity(Player player, WingVisualController visual, ref Vector3 velocity, float dt)
        {
            ApplyPendingWingImpulse(ref velocity, dt);
            if (_state == WingFlightState.Takeoff && !_hasLiftedOff)
                velocity.y = WingFlightRules.ArrestFall(velocity.y, TakeoffArrestSpeed, TakeoffArrestAcceleration, dt);

            float climbPhase = 0f;
            bool hasClimbPhase = false;
            if (_state == WingFlightState.Climb)
            {
                // The climb phase comes from the wing animation when the visual can report it;
                // otherwise it loops once per second of state time.
                hasClimbPhase = visual != null && visual.TryGetClimbPhase(out climbPhase);
                if (!hasClimbPhase)
                {
                    climbPhase = Mathf.Repeat(_stateTime, 1f);
                    hasClimbPhase = true;
                }
            }

            if (_state == WingFlightState.Flight || (_state == WingFlightState.Climb && _poweredFlightEngaged))
            {
                // With no visual, the lift factor is 0.
                float liftFactor = visual != null ? visual.GetLiftFactor() : 0f;
                _aerodynamics.Apply(
                    player,
                    _definition,
                    true,
                    WingInput.BoostHeld,
                    WingInput.JumpHeld,
                    WingInput.DiveHeld,
                    WingInput.AircraftAxes.x,
                    liftFactor,
                    ref velocity,
                    dt);
                return;
            }

            // Eases pitch and bank back while not in powered travel.
            _aerodynamics.RelaxAttitude(dt);
            WingFlightPhysics.Apply(player, _definition, _state, WingInput.MoveDirection, hasClimbPhase, climbPhase, ref velocity, dt);

            HraesvelgrWindFlight.ApplyUnpoweredTailwind(
                _definition,
                player,
                _state,
                ref velocity,
                dt,
                Mathf.Max(WingConfig.GlideHorizontalSpeed.Value, WingConfig.FlightMaxDiveSpeed.Value));
        }

        /// <summary>
        /// Acts only when already in Flight. It seeds the aerodynamics from the current velocity
        /// and forces a flap. Recording boostHeld here stops Tick's boost flap from firing a second
        /// time on the same frame when Boost is already held.
        /// </summary>
        private void BeginPoweredFlight(Player player, WingVisualController visual, bool boostHeld)
        {
            if (_state != WingFlightState.Flight || player == null) return;
            _aerodynamics.BeginPoweredFlight(player.GetVelocity());
            // Every committed flight needs an immediate fresh Boost stroke.
            visual?.RequestFlightFlap();
            _wasBoostHeld = boostHeld;
        }

        /// <summary>
        /// Runs only during a water-launch Takeoff while the player is still in liquid. Before
        /// lift-off it ramps the vertical speed toward 0 at 16 units/s², for example 2 becomes 1.68
        /// in a 0.02 s frame. After lift-off it ramps toward the takeoff velocity at
        /// WaterLaunchAcceleration, and it keeps the current horizontal speed, applied without
        /// damping.
        /// </summary>
        internal void ModifySwimmingVelocity(Player player, float dt)
        {
            if (!_waterLaunch || player == null || !player.InLiquid() || _state != WingFlightState.Takeoff) return;
            float target = _hasLiftedOff
                ? Mathf.Max(0f, HraesvelgrWindFlight.TakeoffVelocity(_definition, WingConfig.WaterLaunchImpulseVelocity.Value))
                : 0f;
            float acceleration = _hasLiftedOff ? Mathf.Max(0f, WingConfig.WaterLaunchAcceleration.Value) : TakeoffArrestAcceleration;
            _waterLaunchVelocity = WingFlightRules.ApproachImpulse(_waterLaunchVelocity, target, acceleration, dt);
            Vector3 launch = player.GetVelocity();
            launch.y = _waterLaunchVelocity;
            player.ForceJump(launch, applyDamping: false);
        }

        /// <summary>
        /// Fires at most once per entry into Takeoff, because entering Takeoff re-arms
        /// _takeoffImpulseConsumed. It needs frame 24 and the clip kind for the launch type:
        /// "Takeoff" from water, "Jump" from land.
        /// </summary>
        internal void OnAnimationImpulse(Player player, string kind, int authoredFrame)
        {
            if (_state != WingFlightState.Takeoff || _takeoffImpulseConsumed) return;
            if (authoredFrame != TakeoffImpulseFrame) return;
            if (!(_waterLaunch ? kind == "Takeoff" : kind == "Jump")) return;
            _takeoffImpulseConsumed = true;
            _hasLiftedOff = true;
            float target = _waterLaunch ? WingConfig.WaterLaunchImpulseVelocity.Value : WingConfig.TakeoffImpulseVelocity.Value;
            target = HraesvelgrWindFlight.TakeoffVelocity(_definition, target);
            QueueWingImpulse(target);
            ModLog.Info("Wing power frame " + kind + "#" + authoredFrame.ToString() + " targetY=" + target.ToString("0.00"));
        }

        /// <summary>
        /// Clears everything and forces Grounded even if the machine is already Grounded, so the
        /// visual receives SetState again.
        /// </summary>
        internal void Reset(WingVisualController visual)
        {
            _wasGrounded = true;
            _groundJumpCandidate = false;
            _takeoffUsed = false;
            _waterLaunch = false;
            _hasLiftedOff = false;
            _takeoffImpulseConsumed = false;
            _jumpHeldTime = 0f;
            _fallingTime = 0f;
            _flightFlapTime = 0f;
            _idleFlightFlapTime = 0f;
            _wingsDeployed = false;
            _poweredFlightEngaged = false;
            _wasBoostHeld = false;
            _waterLaunchVelocity = 0f;
            _abilityLockRemaining = 0f;
            ClearWingImpulse();
            _stamina.Reset(WingFlightState.Grounded);
            _aerodynamics.Reset();
            ChangeState(WingFlightState.Grounded, visual, true);
        }

        /// <summary>
        /// Refuses a dead, teleporting or attached player. Otherwise it starts the lock; in open
        /// air it also resets stamina to Glide and switches to Glide. It returns true whether or
        /// not the player is airborne.
        /// </summary>
        internal bool BeginAbilityAttack(Player player, WingVisualController visual, float duration)
        {
            if (player == null || player.IsDead() || player.IsTeleporting() || player.IsAttached() || player.IsAttachedToShip())
                return false;

            _abilityLockRemaining = Mathf.Max(0f, duration);
            if (!player.IsOnGround() && !player.IsSwimming() && !player.InLiquid())
            {
                _wingsDeployed = true;
                _poweredFlightEngaged = false;
                _stamina.Reset(WingFlightState.Glide);
                ChangeState(WingFlightState.Glide, visual);
            }
            return true;
        }

        internal void KeepAbilityLocked(float duration)
        {
            // Only extends the lock. For example, with 0.3 s left, 0.5 raises it to 0.5 and 0.2
            // leaves it at 0.3.
            _abilityLockRemaining = Mathf.Max(_abilityLockRemaining, Mathf.Max(0f, duration));
        }

        /// <summary>
        /// Builds a one-line debug summary. The player-dependent fields read "none" when player is
        /// null.
        /// </summary>
        internal string Describe(Player player)
        {
            return "state=" + _state +
                " stamina=" + (player != null ? player.GetStamina().ToString("0.0") : "none") +
                " load=" + (player != null ? (EquipmentLoad.Ratio(player) * 100f).ToString("0") + "%" : "none") +
                " multiplier=" + (player != null ? EquipmentLoad.StaminaMultiplier(player).ToString("0.##") : "none") +
                " jumpHold=" + _jumpHeldTime.ToString("0.00") + " falling=" + _fallingTime.ToString("0.00") +
                " waterLaunch=" + _waterLaunch + " deployed=" + _wingsDeployed +
                " powered=" + _poweredFlightEngaged + " airspeed=" + _aerodynamics.Airspeed.ToString("0.0") +
                " pitch=" + _aerodynamics.Pitch.ToString("0.0") + " bank=" + _aerodynamics.Bank.ToString("0.0");
        }

        /// <summary>
        /// Called on every grounded frame. The non-forced ChangeState keeps it from logging or
        /// re-sending the visual state when the machine is already Grounded.
        /// </summary>
        private void ResetGrounded(WingVisualController visual)
        {
            _groundJumpCandidate = false;
            _takeoffUsed = false;
            _waterLaunch = false;
            _hasLiftedOff = false;
            _takeoffImpulseConsumed = false;
            _jumpHeldTime = 0f;
            _fallingTime = 0f;
            _flightFlapTime = 0f;
            _idleFlightFlapTime = 0f;
            _wingsDeployed = false;
            _poweredFlightEngaged = false;
            _wasBoostHeld = false;
            _waterLaunchVelocity = 0f;
            _abilityLockRemaining = 0f;
            ClearWingImpulse();
            _stamina.Reset(WingFlightState.Grounded);
            _aerodynamics.Reset();
            ChangeState(WingFlightState.Grounded, visual);
        }

        /// <summary>
        /// Does nothing for the same state unless forced, and restarts _stateTime on each real
        /// change. Entering Takeoff from another state clears lift-off and any queued impulse.
        /// Every entry into Takeoff, forced re-entries included, re-arms the animation impulse.
        /// </summary>
        private void ChangeState(WingFlightState next, WingVisualController visual, bool force = false)
        {
            if (!force && _state == next) return;
            WingFlightState previous = _state;
            _state = next;
            _stateTime = 0f;
            if (next == WingFlightState.Takeoff)
            {
                if (previous != WingFlightState.Takeoff)
                {
                    _hasLiftedOff = false;
                    ClearWingImpulse();
                }
                _takeoffImpulseConsumed = false;
            }
            ModLog.Info("Flight state " + previous + " -> " + next);
            visual?.SetState(previous, next, _waterLaunch);
        }

        private void QueueWingImpulse(float verticalVelocity)
        {
            // Keeps the larger of the pending and new targets, treating a negative target as 0.
            // Each queue restarts the 0.8 s expiry.
            _pendingVerticalVelocity = Mathf.Max(_pendingVerticalVelocity, Mathf.Max(0f, verticalVelocity));
            _pendingImpulseExpiresAt = Time.time + 0.8f;
        }

        private void ApplyPendingWingImpulse(ref Vector3 velocity, float dt)
        {
            if (_pendingVerticalVelocity <= 0f) return;
            if (Time.time > _pendingImpulseExpiresAt) { ClearWingImpulse(); return; }
            // Moves vy toward the target at PowerStrokeAcceleration. For example, -2 with a target
            // of 6, an acceleration of 40 and dt 0.02 gives -1.2. The impulse is cleared once it
            // is reached within 0.001 or once it expires.
            velocity.y = WingFlightRules.ApproachImpulse(
                velocity.y,
                _pendingVerticalVelocity,
                WingConfig.PowerStrokeAcceleration.Value,
                dt);
            if (velocity.y >= _pendingVerticalVelocity - 0.001f) ClearWingImpulse();
        }

        private void ClearWingImpulse()
        {
            _pendingVerticalVelocity = 0f;
            _pendingImpulseExpiresAt = 0f;
        }
    }
}
