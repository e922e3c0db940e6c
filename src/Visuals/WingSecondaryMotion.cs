/*
 * Layers procedural motion over the animated wing rig in LateUpdate. Each frame it first undoes
 * the previous frame's offsets on the tip bones and on a set of structural bones, keeping any pose
 * the animator rewrote. It then reapplies new offsets built from smoothed wind-and-velocity
 * airflow, the animator state, an oscillation driven by network time, and raycast contact probes.
 * Initialize must run first to collect the bones and size the per-bone arrays. Execution order 250
 * places this after WingFollower's 200.
 */
using System.Linq;
using UnityEngine;

namespace WingsOfTheForgottenGods.Visuals
{
    [DefaultExecutionOrder(250)]
    internal sealed class WingSecondaryMotion : MonoBehaviour
    {
        private Transform _source;
        private Rigidbody _body;
        private Animator _animator;
        private Transform[] _tips;
        /// <summary>
        /// _lastOffsets is the offset last multiplied onto each tip. _tipApplied is the tip's
        /// resulting local rotation, which is compared next frame to tell whether the animator
        /// rewrote the bone.
        /// </summary>
        private Quaternion[] _lastOffsets;
        private Quaternion[] _tipApplied;
        private Transform[] _spines;
        /// <summary>
        /// Per spine bone: the rotation before flex, the rotation after flex, and whether a restore
        /// is owed.
        /// </summary>
        private Quaternion[] _spineBefore;
        private Quaternion[] _spineApplied;
        private bool[] _spinePending;
        /// <summary>
        /// _spineAlong is a 0–1 position along the wing. _spineSide is -1 for left bones and 1 for
        /// right bones, mirroring the bend.
        /// </summary>
        private float[] _spineAlong;
        private float[] _spineSide;
        /// <summary>
        /// A reused buffer for RaycastNonAlloc. A ray reports at most 6 hits.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[6];
        /// <summary>
        /// Per-tip contact strength: set to 1 on a hit, then decayed each frame.
        /// </summary>
        private float[] _contacts;
        private int _probeCursor;
        /// <summary>
        /// Smoothed airflow, where x drives pitch and y drives yaw, each component within the unit
        /// circle.
        /// </summary>
        private Vector2 _smoothed;

        private static readonly int FoldedHash = Animator.StringToHash("Wing_Folded_Idle");
        private static readonly int GlideHash = Animator.StringToHash("Wing_Glide");
        private static readonly int FlightLoopHash = Animator.StringToHash("Wing_Flight_Loop");
        private static readonly int FlightFlapHash = Animator.StringToHash("Wing_Flight_Flap");
        private static readonly int FlightLightFlapHash = Animator.StringToHash("Wing_Flight_Light_Flap");
        private static readonly int ClimbLoopHash = Animator.StringToHash("Wing_Climb_Loop");
        private static readonly int JumpFlapHash = Animator.StringToHash("Wing_Jump_Flap");
        private static readonly int TakeoffHash = Animator.StringToHash("Wing_Takeoff");

        internal void Initialize(Transform source, Rigidbody body, Animator animator)
        {
            _source = source;
            _body = body;
            _animator = animator;
            var displayTransforms = GetComponentsInChildren<Transform>(true);
            // Tips are leaf transforms, inactive ones included, whose names start with bone_right
            // or bone_left.
            _tips = GetComponentsInChildren<Transform>(true)
                .Where(value => value.childCount == 0
                    && (value.name.StartsWith("bone_right", System.StringComparison.OrdinalIgnoreCase)
                        || value.name.StartsWith("bone_left", System.StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            _lastOffsets = new Quaternion[_tips.Length];
            _tipApplied = new Quaternion[_tips.Length];
            _contacts = new float[_tips.Length];
            for (var index = 0; index < _lastOffsets.Length; index++)
            {
                _lastOffsets[index] = Quaternion.identity;
            }

            // Only bones whose numeric suffix is 4, 8, 12, 16, 20 or 24 flex. They are sorted by
            // name so the arrays keep a stable order.
            var flexIndices = new[] { 4, 8, 12, 16, 20, 24 };
            _spines = displayTransforms
                .Where(value => IsStructuralFlexBone(value.name, flexIndices))
                .OrderBy(value => value.name)
                .ToArray();
            _spineBefore = new Quaternion[_spines.Length];
            _spineApplied = new Quaternion[_spines.Length];
            _spinePending = new bool[_spines.Length];
            _spineAlong = new float[_spines.Length];
            _spineSide = new float[_spines.Length];
            for (var index = 0; index < _spines.Length; index++)
            {
                var boneIndex = ParseStructuralIndex(_spines[index].name);
                // Maps the suffix onto 0–1: bone 12 becomes 0.5 and bone 24 becomes 1.
                _spineAlong[index] = Mathf.Clamp01(boneIndex / 24f);
                _spineSide[index] = _spines[index].name.StartsWith(
                    "bone_left",
                    System.StringComparison.OrdinalIgnoreCase) ? -1f : 1f;
            }
        }

        private void LateUpdate()
        {
            if (_tips == null || _source == null)
            {
                return;
            }

            // Removes the previous frame's offset first, so offsets never pile up when the
            // animator does not rewrite these bones; a pose the animator rewrote is kept.
            for (var index = 0; index < _tips.Length; index++)
            {
                // A difference under 0.05 degrees means the bone still holds last frame's result,
                // so the old offset is divided out. Otherwise the animator's new pose is kept as
                // the base.
                if (Quaternion.Angle(_tips[index].localRotation, _tipApplied[index]) < 0.05f)
                {
                    _tips[index].localRotation *= Quaternion.Inverse(_lastOffsets[index]);
                }
            }
            // Spines are restored before new flex is computed, so flex does not compound across
            // frames.
            RestoreStructuralFlex();
            var wind = EnvMan.instance != null ? EnvMan.instance.GetWindForce() : Vector3.zero;
            var velocity = _body != null ? _body.linearVelocity : Vector3.zero;
            var localAirflow = _source.InverseTransformDirection(
                wind * Config.WingConfig.WindResponse.Value
                - velocity * Config.WingConfig.AirflowResponse.Value);
            // Local upward airflow becomes pitch, and negative local rightward airflow becomes
            // yaw.
            var target = new Vector2(localAirflow.y, -localAirflow.x);
            // Exponential smoothing at rate 5, independent of frame rate. At a delta time of 1/60,
            // each frame moves about 8% of the way toward the target.
            _smoothed = Vector2.Lerp(
                _smoothed,
                Vector2.ClampMagnitude(target, 1f),
                1f - Mathf.Exp(-5f * Time.deltaTime));

            var feather = Mathf.Max(0f, Config.WingConfig.FeatherSoftnessDegrees.Value);
            ApplyStructuralFlex(feather);
            ProbeEnvironment();
            var time = (float)Network.WingNetworkState.NetworkTimeSeconds();
            for (var index = 0; index < _tips.Length; index++)
            {
                // Each tip gets its own frequency, 1.7 plus 0.07 per step of index modulo 7, a
                // phase shift of 1.618 times its index, and an amplitude of 0.18. The clock is
                // network time, not local time.
                var flap = Mathf.Sin(time * (1.7f + (index % 7) * 0.07f) + index * 1.618f) * 0.18f;
                var side = _tips[index].name.StartsWith("bone_left", System.StringComparison.OrdinalIgnoreCase) ? -1f : 1f;
                var contact = _contacts[index] * Mathf.Max(0f, Config.WingConfig.EnvironmentCollisionResponse.Value);
                // Every term is scaled by feather degrees. For example, with feather 10, smoothed
                // x 0.5 and flap 0, the pitch offset is 5 degrees.
                var offset = Quaternion.Euler(
                    (_smoothed.x + flap) * feather,
                    (_smoothed.y * 0.45f + contact * side) * feather,
                    (flap + contact * 0.5f) * feather * side);
                _tips[index].localRotation *= offset;
                _lastOffsets[index] = offset;
                _tipApplied[index] = _tips[index].localRotation;
            }
        }

        private void ApplyStructuralFlex(float featherDegrees)
        {
            if (_spines == null || _animator == null || _spines.Length == 0)
            {
                return;
            }

            var state = _animator.IsInTransition(0)
                ? _animator.GetNextAnimatorStateInfo(0)
                : _animator.GetCurrentAnimatorStateInfo(0);
            var hash = state.shortNameHash;
            // Flex strength by state: folded 0.12, glide 0.32, flight loop 0.48, the flap-type
            // states 1, and any other state 0.68.
            var stateScale = hash == FoldedHash
                ? 0.12f
                : hash == GlideHash
                    ? 0.32f
                    : hash == FlightLoopHash
                        ? 0.48f
                        : hash == FlightFlapHash
                            || hash == FlightLightFlapHash
                            || hash == ClimbLoopHash
                            || hash == JumpFlapHash
                            || hash == TakeoffHash
                                ? 1f
                                : 0.68f;
            if (hash == FlightLightFlapHash)
            {
                // The light flap first resolves to 1 in the table above and is then lowered to
                // 0.58.
                stateScale = 0.58f;
            }
            var normalizedFlap = hash == FlightFlapHash
                || hash == FlightLightFlapHash
                || hash == ClimbLoopHash
                || hash == JumpFlapHash
                || hash == TakeoffHash;
            // Flap-type states take one sine cycle per loop of the clip's normalized time. Other
            // states run on network time at 2.4 radians per second for the flight loop and 1.65
            // for the rest.
            var phase = normalizedFlap
                ? Mathf.Repeat(state.normalizedTime, 1f) * Mathf.PI * 2f
                : (float)Network.WingNetworkState.NetworkTimeSeconds() * (hash == FlightLoopHash ? 2.4f : 1.65f);
            var airflowPitch = Mathf.Clamp(_smoothed.x, -1f, 1f);
            var amount = featherDegrees * 0.34f * stateScale;
            for (var index = 0; index < _spines.Length; index++)
            {
                var spine = _spines[index];
                if (spine == null)
                {
                    continue;
                }

                // The phase lags by up to 0.85 radians (0.42 outside flapping) along the wing, so
                // a wave travels outward. The angle mixes 72% sine with 28% airflow pitch. For
                // example, feather 10 and scale 1 give an amount of 3.4, so a sine of 1 with zero
                // airflow yields about 2.45 degrees.
                var angle = (Mathf.Sin(phase - _spineAlong[index] * (normalizedFlap ? 0.85f : 0.42f)) * 0.72f + airflowPitch * 0.28f)
                    * amount * _spineSide[index];
                _spineBefore[index] = spine.localRotation;
                // Rotates in world space about this object's forward axis, then records the
                // resulting local rotation for the restore check.
                spine.rotation = Quaternion.AngleAxis(angle, transform.forward) * spine.rotation;
                _spineApplied[index] = spine.localRotation;
                _spinePending[index] = true;
            }
        }

        private void RestoreStructuralFlex()
        {
            if (_spines == null)
            {
                return;
            }

            for (var index = _spines.Length - 1; index >= 0; index--)
            {
                var spine = _spines[index];
                if (_spinePending[index] && spine != null)
                {
                    // The bone is restored only if it still holds the flexed rotation. The pending
                    // flag is cleared either way, so a pose the animator rewrote is never
                    // overwritten.
                    if (Quaternion.Angle(spine.localRotation, _spineApplied[index]) < 0.05f)
                    {
                        spine.localRotation = _spineBefore[index];
                    }
                    _spinePending[index] = false;
                }
            }
        }

        private static bool IsStructuralFlexBone(string name, int[] flexIndices)
        {
            var index = ParseStructuralIndex(name);
            if (index < 0)
            {
                return false;
            }
            for (var entry = 0; entry < flexIndices.Length; entry++)
            {
                if (index == flexIndices[entry])
                {
                    return true;
                }
            }
            return false;
        }

        private static int ParseStructuralIndex(string name)
        {
            // Requires a dot right after the side prefix. For example, bone_left.12 gives 12,
            // while bone_left or bone_left.x gives -1.
            if (!name.StartsWith("bone_right.", System.StringComparison.OrdinalIgnoreCase)
                && !name.StartsWith("bone_left.", System.StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            var separator = name.LastIndexOf('.');
            return separator >= 0 && int.TryParse(name.Substring(separator + 1), out var value)
                ? value
                : -1;
        }

        private void ProbeEnvironment()
        {
            if (_tips.Length == 0)
            {
                return;
            }

            for (var index = 0; index < _contacts.Length; index++)
            {
                // Contact fades at 4 per second, taking 0.25 seconds from 1 to 0.
                _contacts[index] = Mathf.MoveTowards(_contacts[index], 0f, Time.deltaTime * 4f);
            }

            // At most 8 tips are probed per frame, continuing round-robin from the cursor. With 20
            // tips, each tip is probed every 2 to 3 frames.
            var count = Mathf.Min(8, _tips.Length);
            for (var probe = 0; probe < count; probe++)
            {
                var index = _probeCursor++ % _tips.Length;
                var tip = _tips[index];
                if (tip.parent == null)
                {
                    continue;
                }

                var delta = tip.position - tip.parent.position;
                var distance = delta.magnitude;
                if (distance < 0.01f)
                {
                    continue;
                }

                // Casts from the parent bone toward the tip over the bone's length plus 0.025, on
                // all layers, ignoring triggers.
                var hitCount = Physics.RaycastNonAlloc(
                    tip.parent.position,
                    delta / distance,
                    _hits,
                    distance + 0.025f,
                    ~0,
                    QueryTriggerInteraction.Ignore);
                for (var hit = 0; hit < hitCount; hit++)
                {
                    var collider = _hits[hit].collider;
                    // Hits on colliders under the source transform are skipped, so the wearer's
                    // own body does not count as contact.
                    if (collider == null || collider.transform.IsChildOf(_source))
                    {
                        continue;
                    }
                    _contacts[index] = 1f;
                    break;
                }
            }
        }

        private void OnDisable()
        {
            // Puts the spine bones back to their pre-flex rotations when the component is
            // disabled.
            RestoreStructuralFlex();
        }
    }
}
