/*
 * Shapes velocity for unpowered wing states through Apply. Each controlled state adjusts vertical
 * speed and steers the horizontal part, which is then written back, and the body is turned toward
 * a chosen direction. Glide caps descent and bends momentum toward a base speed with a limited
 * turn rate, Exhausted caps descent and steers toward flight speed, and Flight holds a one-frame
 * upward push while cruising. Climb changes only vertical speed through the lift curve, and
 * Takeoff keeps horizontal velocity and only turns the body.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Flight
{
    internal static class WingFlightPhysics
    {
        internal static void Apply(
            Player player,
            WingDefinition definition,
            WingFlightState state,
            Vector3 move,
            bool hasClimbPhase,
            float climbPhase,
            ref Vector3 velocity,
            float dt)
        {
            // States outside ControlsVelocity, such as Grounded and Airborne, leave velocity and
            // rotation untouched.
            if (!WingFlightRules.ControlsVelocity(state))
                return;

            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 planarInput = Vector3.ProjectOnPlane(move, Vector3.up);
            // Only input longer than one unit is normalized, so partial analog input keeps its
            // smaller length.
            if (planarInput.sqrMagnitude > 1f) planarInput.Normalize();
            Vector3 turnDirection = planarInput;
            float turnRate = WingConfig.TurnSpeedDegrees.Value;

            switch (state)
            {
                case WingFlightState.Glide:
                    // The descent is capped and horizontal momentum bleeds off toward the
                    // configured glide base speed.
                    velocity.y = Mathf.Max(
                        velocity.y,
                        -Mathf.Abs(WingConfig.GlideDescentSpeed.Value));
                    horizontal = SteerGlide(
                        horizontal,
                        planarInput,
                        WingConfig.GlideHorizontalSpeed.Value,
                        WingConfig.GlideMomentumDecay.Value,
                        WingConfig.GlideTurnSpeedDegrees.Value,
                        dt);
                    // A gliding body faces where it is actually travelling rather than where the
                    // stick points, and turns at the glide rate.
                    turnDirection = horizontal;
                    turnRate = WingConfig.GlideTurnSpeedDegrees.Value;
                    break;

                case WingFlightState.Exhausted:
                    velocity.y = Mathf.Max(
                        velocity.y,
                        -Mathf.Abs(WingConfig.ExhaustedDescentSpeed.Value));
                    horizontal = Steer(horizontal, planarInput, WingConfig.FlightHorizontalSpeed.Value, dt);
                    break;

                case WingFlightState.Flight:
                    // Assigned rather than added. For example, gravity -9.81 at dt 0.02 sets vy to
                    // 0.196 on every frame.
                    velocity.y = Mathf.Max(0f, -Physics.gravity.y) * dt;   // Counter gravity for level flight.
                    horizontal = Steer(horizontal, planarInput, WingConfig.FlightHorizontalSpeed.Value, dt); // Cruise.
                    break;

                case WingFlightState.Climb:
                    // The machine always supplies a phase in Climb, either from the animation or
                    // from state time.
                    if (hasClimbPhase) ApplyContinuousClimb(definition, ref velocity, climbPhase, EquipmentLoad.Ratio(player), dt);
                    break;

                default:
                    break;
            }

            velocity.x = horizontal.x;
            velocity.z = horizontal.z;
            SmoothTurn(player, turnDirection, turnRate, dt);
        }

        /// <summary>
        /// With load 0, both strength and speed factor are 1; full load cuts them to 0.48 and 0.62.
        /// At the curve peak of 1.0, acceleration is ×1.55 at full climb speed. At the 0.08 trough
        /// it is ×0.538 and the speed is ×0.356. Gravity is added to the step size so the climb can
        /// overcome it.
        /// </summary>
        private static void ApplyContinuousClimb(
            WingDefinition definition,
            ref Vector3 velocity,
            float phase,
            float load,
            float dt)
        {
            float strength = Mathf.Lerp(1f, 0.48f, Mathf.Clamp01(load));
            float curve = WingFlightRules.ClimbLiftCurve(phase);
            // Gravity is taken as at least 1 so the step never collapses to zero.
            float gravity = Mathf.Max(1f, Mathf.Abs(Physics.gravity.y));
            // Only the vertical speed is changed. Any leftover forward momentum remains intact.
            float baseAcceleration = Mathf.Max(0f, WingConfig.SustainedClimbAcceleration.Value);
            float acceleration = baseAcceleration * Mathf.Lerp(0.45f, 1.55f, curve);
            float climbSpeed = HraesvelgrWindFlight.ClimbSpeed(
                definition,
                Mathf.Max(0.5f, WingConfig.ClimbSpeed.Value))
                * Mathf.Lerp(1f, 0.62f, Mathf.Clamp01(load))
                * Mathf.Lerp(0.3f, 1f, curve);
            velocity.y = Mathf.MoveTowards(
                velocity.y,
                climbSpeed,
                (gravity + acceleration * strength) * dt);
        }

        /// <summary>
        /// With no input, the current velocity is kept; otherwise it moves toward full speed in the
        /// input direction at HorizontalAcceleration.
        /// </summary>
        private static Vector3 Steer(Vector3 current, Vector3 direction, float speed, float dt)
        {
            if (direction.sqrMagnitude < 0.001f) return current;
            Vector3 target = direction.normalized * Mathf.Max(0f, speed);
            return Vector3.MoveTowards(
                current,
                target,
                Mathf.Max(0f, WingConfig.HorizontalAcceleration.Value) * dt);
        }

        // With no input the existing heading speed decays smoothly toward the configured base;
        // input rotates at most the configured degrees per second toward its chosen heading
        // while changing speed toward the same base.
        internal static Vector3 SteerGlide(
            Vector3 current,
            Vector3 direction,
            float baseSpeed,
            float momentumDecay,
            float turnSpeedDegrees,
            float dt)
        {
            // For example, a current speed of 12 with base 8, decay 2 and dt 0.5 gives 11.
            float speed = Mathf.MoveTowards(current.magnitude, Mathf.Max(0f, baseSpeed), Mathf.Max(0f, momentumDecay) * dt);
            if (direction.sqrMagnitude < 0.001f)
                return current.sqrMagnitude > 0.001f ? current.normalized * speed : current;
            if (current.sqrMagnitude < 0.001f) return direction.normalized * speed;

            Vector3 from = current.normalized;
            Vector3 to = direction.normalized;
            float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(from, to), -1f, 1f));
            float step = Mathf.Min(angle, Mathf.Deg2Rad * Mathf.Max(0f, turnSpeedDegrees) * dt);
            // Snaps straight to the target heading once the remaining angle fits in this frame's
            // step.
            if (step >= angle - 0.0001f) return to * speed;

            // Rotate about the shortest-route plane; when the vectors are parallel or opposite,
            // fall back to another axis derived from the current vector: up made square to it, so
            // a level heading turns within the horizontal plane.
            Vector3 axis = Vector3.Cross(from, to);
            if (axis.sqrMagnitude < 0.000001f)
            {
                axis = Vector3.ProjectOnPlane(Vector3.up, from);
                if (axis.sqrMagnitude < 0.000001f) axis = Vector3.Cross(from, Vector3.right);
            }
            axis.Normalize();

            float sine = Mathf.Sin(step);
            float cosine = Mathf.Cos(step);
            // Rodrigues rotation of the unit heading by the step angle about the axis.
            Vector3 rotated = from * cosine +
                              Vector3.Cross(axis, from) * sine +
                              axis * Vector3.Dot(axis, from) * (1f - cosine);
            return rotated.normalized * speed;
        }

        /// <summary>
        /// Rotates the whole transform toward a look along the direction with world up, by at most
        /// the turn rate times dt.
        /// </summary>
        private static void SmoothTurn(Player player, Vector3 direction, float turnSpeedDegrees, float dt)
        {
            if (direction.sqrMagnitude < 0.001f) return;
            Quaternion target = Quaternion.LookRotation(direction.normalized, Vector3.up);
            player.transform.rotation = Quaternion.RotateTowards(
                player.transform.rotation,
                target,
                Mathf.Max(0f, turnSpeedDegrees) * dt);
        }
    }
}
