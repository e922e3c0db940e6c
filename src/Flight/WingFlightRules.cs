/*
 * Stateless helpers: state predicates used by the flight machine, plus scalar formulas for
 * attitude targets, airspeed integration, the climb lift curve and capped approaches. The approach
 * helpers treat a negative acceleration or dt as zero, so they never move a value the wrong way.
 */
using UnityEngine;

namespace WingsOfTheForgottenGods.Flight
{
    internal static class WingFlightRules
    {
        internal static bool WaitForJumpApex(bool jumpCandidate, bool takeoffUsed, float verticalVelocity, float apexVelocity)
        {
            // For example, a ground jump at vy 3 with an apex velocity of 1.5 waits; once the
            // takeoff is used, it never waits.
            return jumpCandidate && !takeoffUsed && verticalVelocity > apexVelocity;
        }

        internal static float PitchTarget(bool climbHeld, bool diveHeld, float pitchUp, float pitchDown, float climbAuthority)
        {
            // Both held or neither gives level; dive alone gives -|pitchDown|; climb alone gives
            // climbAuthority clamped to 0..1 times |pitchUp|, for example 0.5 × 30 = 15.
            if (climbHeld == diveHeld) return 0f;
            if (!climbHeld) return -Mathf.Abs(pitchDown);
            return Mathf.Clamp01(climbAuthority) * Mathf.Abs(pitchUp);
        }

        internal static float BankTarget(float horizontalInput, float maxBank)
        {
            // The sign is inverted: input 0.5 with a maximum of 40 gives -20.
            return -Mathf.Clamp(horizontalInput, -1f, 1f) * Mathf.Abs(maxBank);
        }

        internal static float GravityEnergyExchange(float pitchDegrees, float gravity, float climbEnergyCost)
        {
            // A nose-down descent converts gravity's along-path component into speed. During a
            // climb, only the climb-cost fraction of that component is taken from speed.
            float alongPath = -Mathf.Sin(pitchDegrees * Mathf.Deg2Rad) * Mathf.Abs(gravity);
            if (pitchDegrees <= 0f) return alongPath;
            return alongPath * Mathf.Clamp01(climbEnergyCost);
        }

        internal static float AdvanceAirspeed(
            float current,
            float pitchDegrees,
            float gravity,
            float poweredAcceleration,
            float strokeAcceleration,
            float drag,
            float climbEnergyCost,
            float dt,
            float maximum)
        {
            // Sums the energy exchange with the powered and stroke accelerations, subtracts drag,
            // scales by dt and clamps the result to 0..maximum. Negative accelerations, drag or dt
            // are ignored.
            return Mathf.Clamp(
                current +
                    (GravityEnergyExchange(pitchDegrees, gravity, climbEnergyCost) +
                    Mathf.Max(0f, poweredAcceleration) +
                    Mathf.Max(0f, strokeAcceleration) -
                    Mathf.Max(0f, drag)) * Mathf.Max(0f, dt),
                0f,
                Mathf.Max(0f, maximum));
        }

        internal static bool ShouldGlide(WingFlightState current, float fallingTime, float delay)
        {
            // States that are already airborne with the wings working stay gliding; any other
            // state switches only after falling for the delay.
            switch (current)
            {
                case WingFlightState.Climb:
                case WingFlightState.Flight:
                case WingFlightState.Glide:
                case WingFlightState.Exhausted:
                    return true;
                default:
                    return fallingTime >= delay;
            }
        }

        internal static bool ShouldPlayGroundFold(WingFlightState previous)
        {
            // Only a real previous air state should play the fold pose.
            return previous != WingFlightState.Grounded && previous != WingFlightState.Airborne;
        }
        internal static bool SuppressVanillaRunDrain(WingFlightState state)
        {
            // Powered-flight stamina is owned by the mod state machine, not vanilla Run.
            return state == WingFlightState.Takeoff || state == WingFlightState.Climb || state == WingFlightState.Flight;
        }

        internal static bool BlocksAttacks(WingFlightState state)
        {
            // Only Flight and Exhausted block attacks; Glide, Climb and Takeoff do not.
            return state == WingFlightState.Flight || state == WingFlightState.Exhausted;
        }

        internal static bool BlocksNaturalStaminaRegen(bool wingsEquipped, bool onGround)
        {
            // With wings equipped, natural stamina regeneration only happens on the ground.
            return wingsEquipped && !onGround;
        }

        internal static bool ControlsVelocity(WingFlightState state)
        {
            switch (state)
            {
                case WingFlightState.Takeoff:
                case WingFlightState.Climb:
                case WingFlightState.Flight:
                case WingFlightState.Glide:
                case WingFlightState.Exhausted:
                    return true;
                default:
                    return false;
            }
        }

        internal static float AnimatedStroke(float phase, float start, float end)
        {
            // A half-sine bump that is 0 at both ends and 1 at the midpoint. For example, with
            // start 0.2 and end 0.6, phase 0.4 gives 1.
            if (phase <= start || phase >= end) return 0f;
            return Mathf.Sin(Mathf.InverseLerp(start, end, phase) * Mathf.PI);
        }

        // Smooth piecewise lift curve over one climb cycle. Segment endpoints join smoothly.
        internal static float ClimbLiftCurve(float phase)
        {
            // Wrapped so any phase maps into one cycle. The value starts and ends at 0.18, so the
            // cycle loops without a jump; it dips to 0.08 at 0.14 and peaks at 1.0 at 0.72.
            phase = Mathf.Repeat(phase, 1f);
            if (phase < 0.14f) return SmoothSegment(phase, 0.00f, 0.14f, 0.18f, 0.08f);
            if (phase < 0.40f) return SmoothSegment(phase, 0.14f, 0.40f, 0.08f, 0.14f);
            if (phase < 0.56f) return SmoothSegment(phase, 0.40f, 0.56f, 0.14f, 0.68f);
            if (phase < 0.72f) return SmoothSegment(phase, 0.56f, 0.72f, 0.68f, 1.00f);
            if (phase < 0.86f) return SmoothSegment(phase, 0.72f, 0.86f, 1.00f, 0.46f);
            return SmoothSegment(phase, 0.86f, 1.0f, 0.46f, 0.18f);
        }

        internal static float ApproachImpulse(float current, float target, float acceleration, float dt)
        {
            return Mathf.MoveTowards(current, target, Mathf.Max(0f, acceleration) * Mathf.Max(0f, dt));
        }

        internal static float ArrestFall(float current, float arrestSpeed, float acceleration, float dt)
        {
            // Only slows a fall faster than arrestSpeed and never pushes past it. Slower values
            // and upward speeds come back unchanged.
            return current < arrestSpeed
                ? Mathf.MoveTowards(current, arrestSpeed, Mathf.Max(0f, acceleration) * Mathf.Max(0f, dt))
                : current;
        }

        private static float SmoothSegment(float value, float start, float end, float from, float to)
        {
            float t = Mathf.InverseLerp(start, end, value);
            // Smoothstep gives each segment zero slope at its ends, which is why the pieces join
            // smoothly; for example, t 0.5 stays 0.5.
            t = t * t * (3f - 2f * t);
            return Mathf.Lerp(from, to, t);
        }
    }
}
