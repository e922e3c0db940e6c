/*
 * Moves a winged player through the air each frame. Apply keeps its own airspeed, pitch and bank
 * between calls, steers pitch and bank toward targets set by the climb, dive and turn inputs, yaws
 * the player from the bank, and advances airspeed from thrust, drag and pitch. It then blends the
 * caller's velocity toward a vector along the facing and pitch. Airspeed and attitude are seeded
 * by BeginPoweredFlight, or on the first Apply after Reset from the current velocity.
 * EquipmentLoad turns carried weight into a lift check and a stamina cost multiplier.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Flight
{
    internal static class EquipmentLoad
    {
        /// <summary>
        /// Carried weight divided by carry capacity, with capacity floored at 1 so it never divides
        /// by zero; e.g. 150 of 300 gives 0.5. A null player counts as fully loaded (1).
        /// </summary>
        internal static float Ratio(Player player)
        {
            if (player == null) return 1f;
            var maximumCarryWeight = Mathf.Max(1f, player.GetMaxCarryWeight());
            return Mathf.Max(0f, player.GetInventory().GetTotalWeight() / maximumCarryWeight);
        }

        internal static bool CanGenerateLift(Player player)
        {
            return CanGenerateLiftForRatio(Ratio(player));
        }

        /// <summary>
        /// Lift is allowed up to and including exactly full load; anything heavier grounds the
        /// wings.
        /// </summary>
        internal static bool CanGenerateLiftForRatio(float ratio)
        {
            return ratio <= 1f;
        }

        internal static float StaminaMultiplier(Player player)
        {
            return StaminaMultiplierForRatio(Ratio(player));
        }

        /// <summary>
        /// Steps up by 0.25 per fifth of capacity, with each bound inclusive: 0.2 gives 1, 0.5
        /// gives 1.5, 0.81 or any overload gives 2.
        /// </summary>
        internal static float StaminaMultiplierForRatio(float ratio)
        {
            if (ratio <= 0.2f) return 1f;
            if (ratio <= 0.4f) return 1.25f;
            if (ratio <= 0.6f) return 1.5f;
            if (ratio <= 0.8f) return 1.75f;
            return 2f;
        }
    }

    internal sealed class WingAerodynamics
    {
        /// <summary>
        /// Per-flight state. _initialized stops EnsureInitialized from reseeding mid-flight, and
        /// _entryBoostRemaining counts down seconds of extra thrust after BeginPoweredFlight.
        /// </summary>
        private bool _initialized;
        private float _airspeed;
        private float _pitch;
        private float _bank;
        private float _entryBoostRemaining;

        internal float Airspeed { get { return _airspeed; } }
        internal float Pitch { get { return _pitch; } }
        internal float Bank { get { return _bank; } }

        internal void Apply(
            Player player,
            WingDefinition definition,
            bool powered,
            bool boostHeld,
            bool climbHeld,
            bool diveHeld,
            float horizontalControl,
            float stroke,
            ref Vector3 velocity,
            float dt)
        {
            if (player == null || dt <= 0f) return;
            EnsureInitialized(player, velocity);

            // Minimum and cruise speeds are floored so cruise is always at least 0.1 above
            // minimum, which keeps the InverseLerp ranges and the divisor below non-zero.
            var minimumSpeed = Mathf.Max(0.1f, WingConfig.FlightEntrySpeed.Value);
            var cruiseSpeed = Mathf.Max(minimumSpeed + 0.1f, WingConfig.FlightHorizontalSpeed.Value);
            var cruiseRatio = Mathf.InverseLerp(minimumSpeed, cruiseSpeed, _airspeed);
            var targetPitch = WingFlightRules.PitchTarget(
                climbHeld,
                diveHeld,
                WingConfig.FlightPitchUpDegrees.Value,
                WingConfig.FlightPitchDownDegrees.Value,
                cruiseRatio);
            var targetBank = WingFlightRules.BankTarget(horizontalControl, WingConfig.FlightBankDegrees.Value);
            _pitch = Mathf.MoveTowards(_pitch, targetPitch, Mathf.Max(0f, WingConfig.FlightPitchResponse.Value) * dt);
            _bank = Mathf.MoveTowards(_bank, targetBank, Mathf.Max(0f, WingConfig.FlightBankResponse.Value) * dt);

            var maximumBank = Mathf.Max(1f, Mathf.Abs(WingConfig.FlightBankDegrees.Value));
            // Positive bank yaws negatively. The rate is scaled down to 35% at minimum speed; e.g.
            // bank 15 of 30, turn speed 90, cruiseRatio 0, dt 0.02 gives -0.5*90*0.35*0.02 =
            // -0.315 degrees.
            var turn = -(_bank / maximumBank) * Mathf.Max(0f, WingConfig.FlightBankTurnSpeed.Value)
                * Mathf.Lerp(0.35f, 1f, cruiseRatio) * dt;
            if (Mathf.Abs(turn) > 0.0001f)
                player.transform.rotation = Quaternion.AngleAxis(turn, Vector3.up) * player.transform.rotation;

            var gravity = Mathf.Max(0.1f, Mathf.Abs(Physics.gravity.y));
            // 1 at minimum speed and 0 at cruise or faster, so boost and stroke thrust fade out as
            // airspeed nears cruise.
            var accelerationRatio = Mathf.Clamp01((cruiseSpeed - _airspeed) / Mathf.Max(0.1f, cruiseSpeed - minimumSpeed));
            var constantAcceleration = powered && boostHeld
                ? Mathf.Max(0f, WingConfig.FlightPoweredAcceleration.Value) * accelerationRatio
                : 0f;
            constantAcceleration += HraesvelgrWindFlight.PoweredAcceleration(definition, player, velocity);
            // The entry boost needs powered flight and burns down only on frames where it applies.
            if (powered && _entryBoostRemaining > 0f)
            {
                constantAcceleration += Mathf.Max(0f, WingConfig.FlightEntryBoostAcceleration.Value);
                _entryBoostRemaining = Mathf.Max(0f, _entryBoostRemaining - dt);
            }

            // Drag runs from 35% of the configured value at cruise to 135% at the maximum dive
            // speed; powered coasting without boost adds a flat deceleration while above minimum
            // speed.
            var drag = Mathf.Max(0f, WingConfig.FlightDrag.Value)
                * Mathf.Lerp(0.35f, 1.35f, Mathf.InverseLerp(cruiseSpeed, Mathf.Max(cruiseSpeed + 0.1f, WingConfig.FlightMaxDiveSpeed.Value), _airspeed));
            if (powered && !boostHeld && _airspeed > minimumSpeed)
                drag += Mathf.Max(0f, WingConfig.FlightCoastDeceleration.Value);
            var entryWindowIsOpen = _entryBoostRemaining > 0f;
            // During the entry window a wing stroke pushes at full strength; afterwards it needs
            // boost held and fades with accelerationRatio.
            var strokeAcceleration = (boostHeld || entryWindowIsOpen)
                ? Mathf.Clamp01(stroke) * Mathf.Max(0f, WingConfig.FlightStrokeForwardAcceleration.Value)
                  * (entryWindowIsOpen ? 1f : accelerationRatio)
                : 0f;
            var maximumSpeed = HraesvelgrWindFlight.MaximumSpeed(
                definition,
                player,
                velocity,
                Mathf.Max(cruiseSpeed, WingConfig.FlightMaxDiveSpeed.Value));
            _airspeed = WingFlightRules.AdvanceAirspeed(
                _airspeed,
                _pitch,
                gravity,
                constantAcceleration,
                strokeAcceleration,
                drag,
                WingConfig.FlightClimbEnergyCost.Value,
                dt,
                maximumSpeed);
            // Airspeed never drops below the minimum speed, whatever the pitch or drag.
            _airspeed = Mathf.Max(minimumSpeed, _airspeed);

            var pitchRadians = _pitch * Mathf.Deg2Rad;
            var horizontal = Vector3.ProjectOnPlane(player.transform.forward, Vector3.up);
            // Looking straight up or down leaves no horizontal heading, so world forward is used
            // instead.
            if (horizontal.sqrMagnitude < 0.001f) horizontal = Vector3.forward;
            horizontal.Normalize();
            var direction = horizontal * Mathf.Cos(pitchRadians) + Vector3.up * Mathf.Sin(pitchRadians);
            var target = direction.normalized * _airspeed;
            // Climb lift is added to the target before blending, so only the alpha share of it
            // reaches velocity this frame.
            if (boostHeld && climbHeld)
                target.y += Mathf.Clamp01(stroke) * Mathf.Max(0f, WingConfig.ClimbStrokeLiftAcceleration.Value) * dt;
            // Frame-rate independent smoothing: with response 5 and dt 0.02, alpha = 1 - e^-0.1 ≈
            // 0.095.
            var alpha = 1f - Mathf.Exp(-Mathf.Max(0f, WingConfig.FlightVelocityResponse.Value) * dt);
            velocity = Vector3.Lerp(velocity, target, alpha);
            // When powered, an upward g·dt is added after the blend and is not smoothed by it.
            if (powered) velocity.y += gravity * dt;
        }

        /// <summary>
        /// Clears state so the next Apply reseeds from the velocity then passed in.
        /// </summary>
        internal void Reset()
        {
            _initialized = false;
            _airspeed = 0f;
            _pitch = 0f;
            _bank = 0f;
            _entryBoostRemaining = 0f;
        }

        internal void BeginPoweredFlight(Vector3 velocity)
        {
            var horizontalSpeed = Vector3.ProjectOnPlane(velocity, Vector3.up).magnitude;
            // Starts at the faster of current horizontal speed and the entry speed, level, and
            // opens the entry boost window.
            _airspeed = Mathf.Max(horizontalSpeed, Mathf.Max(0f, WingConfig.FlightEntrySpeed.Value));
            _pitch = 0f;
            _bank = 0f;
            _entryBoostRemaining = Mathf.Max(0f, WingConfig.FlightEntryBoostSeconds.Value);
            _initialized = true;
        }

        /// <summary>
        /// Eases pitch and bank back to level at their normal response rates without touching
        /// airspeed.
        /// </summary>
        internal void RelaxAttitude(float dt)
        {
            _pitch = Mathf.MoveTowards(_pitch, 0f, Mathf.Max(0f, WingConfig.FlightPitchResponse.Value) * dt);
            _bank = Mathf.MoveTowards(_bank, 0f, Mathf.Max(0f, WingConfig.FlightBankResponse.Value) * dt);
        }

        private void EnsureInitialized(Player player, Vector3 velocity)
        {
            if (_initialized) return;
            var horizontalVelocity = Vector3.ProjectOnPlane(velocity, Vector3.up);
            // Airspeed starts at the horizontal speed, but never below the lower of the glide and
            // cruise speeds.
            _airspeed = Mathf.Max(horizontalVelocity.magnitude, Mathf.Min(WingConfig.GlideHorizontalSpeed.Value, WingConfig.FlightHorizontalSpeed.Value));
            // Pitch comes from the climb or sink angle, clamped to the dive and climb limits; e.g.
            // falling at 5 with horizontal speed 5 gives -45 degrees before clamping.
            _pitch = Mathf.Atan2(velocity.y, Mathf.Max(0.1f, horizontalVelocity.magnitude)) * Mathf.Rad2Deg;
            _pitch = Mathf.Clamp(
                _pitch,
                -Mathf.Abs(WingConfig.FlightPitchDownDegrees.Value),
                Mathf.Abs(WingConfig.FlightPitchUpDegrees.Value));
            _bank = 0f;
            // The player is turned to face the direction of travel only when horizontal movement
            // is large enough to give a heading.
            if (horizontalVelocity.sqrMagnitude > 0.1f)
                player.transform.rotation = Quaternion.LookRotation(horizontalVelocity.normalized, Vector3.up);
            _initialized = true;
        }
    }
}
