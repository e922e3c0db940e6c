/*
 * Layers procedural rotations over a player's animated skeleton after animation has run, blending
 * a flight pose, an airborne combat torso correction, a Nidhogg cast pose and a Tyr attack pose.
 * Callers resolve bones once through Initialize and then drive the layers through the setters and
 * the Start and Cancel methods, which only record flags, attitude and start times. Each LateUpdate
 * first undoes the previous frame's offsets, eases one weight per layer toward its target, and
 * applies the layers in a fixed order, each one reading bone positions already moved by the ones
 * before it. Every bone change goes through BoneOffset, which remembers the pre-offset local pose
 * so the next frame can revert it only if the animator left the bone untouched.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Flight;

namespace WingsOfTheForgottenGods.Visuals
{
    /// <summary>
    /// Order 150 runs this LateUpdate after the LateUpdate of scripts with a lower order, such as
    /// the default 0, within the same frame.
    /// </summary>
    [DefaultExecutionOrder(150)]
    internal sealed class WingPlayerFlightPose : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize even when no visual is found; a null owner makes LateUpdate stop after
        /// restoring and blending.
        /// </summary>
        private Player _owner;
        /// <summary>
        /// Only read by TyrAttackProgress; when null, a started Tyr attack reports full progress,
        /// which TyrPoseBlend turns into zero weight.
        /// </summary>
        private Animator _wingAnimator;
        /// <summary>
        /// Each BoneOffset wraps a bone that may be null; its methods do nothing then, so an
        /// unresolved bone just drops out of every layer.
        /// </summary>
        private BoneOffset _hips;
        private BoneOffset _spine;
        private BoneOffset _chest;
        private BoneOffset _neck;
        private BoneOffset _leftUpper;
        private BoneOffset _leftLower;
        private BoneOffset _rightUpper;
        private BoneOffset _rightLower;
        private BoneOffset _leftUpperLeg;
        private BoneOffset _leftLowerLeg;
        private BoneOffset _rightUpperLeg;
        private BoneOffset _rightLowerLeg;
        /// <summary>
        /// Used only as aim targets for PointBone; these transforms are never rotated here.
        /// </summary>
        private Transform _head;
        private Transform _leftHand;
        private Transform _rightHand;
        private Transform _leftFoot;
        private Transform _rightFoot;
        /// <summary>
        /// Target for _blend: true eases the flight pose in, false eases it out.
        /// </summary>
        private bool _flying;
        /// <summary>
        /// Flight pose weight in 0..1, moved by at most deltaTime / FlightPoseBlendSeconds per
        /// frame.
        /// </summary>
        private float _blend;
        /// <summary>
        /// Glide and Climb count as airborne for the combat, bow and caching logic.
        /// </summary>
        private WingFlightState _state;
        private float _combatBlend;
        private float _nidhoggCastDuration;
        private float _nidhoggBlend;
        /// <summary>
        /// -1 marks no cast in progress; LateUpdate sets it back to -1 once the cast has finished
        /// and its weight has decayed.
        /// </summary>
        private float _nidhoggCastStartedAt = -1f;
        private bool _tyrAttackActive;
        private bool _tyrLeftWing;
        private bool _tyrAirborne;
        /// <summary>
        /// -1 together with _tyrAttackActive false marks no attack; otherwise the Time.time at
        /// which the attack is taken to have begun.
        /// </summary>
        private float _tyrAttackStartedAt = -1f;
        private float _tyrBlend;
        /// <summary>
        /// Degrees supplied by SetFlightAttitude; pitch is subtracted from the configured body
        /// pitch and bank rolls around the owner's forward axis.
        /// </summary>
        private float _flightPitch;
        private float _flightBank;
        /// <summary>
        /// True once CacheAirborneBodyFrame has stored the seven local rotations below; SetState
        /// clears it when the state leaves Glide and Climb.
        /// </summary>
        private bool _airborneLowerBodyCached;
        private Quaternion _airborneHipsLocal;
        private Quaternion _airborneSpineLocal;
        private Quaternion _airborneChestLocal;
        private Quaternion _airborneLeftUpperLegLocal;
        private Quaternion _airborneLeftLowerLegLocal;
        private Quaternion _airborneRightUpperLegLocal;
        private Quaternion _airborneRightLowerLegLocal;
        /// <summary>
        /// Short-name hashes of the four wing animator states treated as Tyr attacks, compared
        /// against layer 0 state info.
        /// </summary>
        private static readonly int GroundAttackRightHash = Animator.StringToHash("Wing_Ground_Attack_R");
        private static readonly int GroundAttackLeftHash = Animator.StringToHash("Wing_Ground_Attack_L");
        private static readonly int GlideAttackRightHash = Animator.StringToHash("Wing_Glide_Attack_R");
        private static readonly int GlideAttackLeftHash = Animator.StringToHash("Wing_Glide_Attack_L");

        /// <summary>
        /// Resolves every bone from the humanoid avatar first and falls back to a name search under
        /// the visual. If the owner has no visual it returns before creating any BoneOffset,
        /// leaving all bone fields null so later layers skip them.
        /// </summary>
        internal void Initialize(Player owner, Animator animator, Animator wingAnimator)
        {
            _owner = owner;
            _wingAnimator = wingAnimator;
            GameObject visual = owner == null ? null : owner.GetVisual();
            if (visual == null)
            {
                return;
            }

            Transform hips = Human(animator, HumanBodyBones.Hips) ?? FindBone(visual, "hips", "pelvis");
            Transform spine = Human(animator, HumanBodyBones.Spine) ?? FindBone(visual, "spine", "spine1");
            // UpperChest is tried before Chest; an unmapped humanoid bone yields null from
            // GetBoneTransform and the next option is tried.
            Transform chest = Human(animator, HumanBodyBones.UpperChest)
                ?? Human(animator, HumanBodyBones.Chest)
                ?? FindBone(visual, "upperchest", "chest", "spine2");
            Transform neck = Human(animator, HumanBodyBones.Neck) ?? FindBone(visual, "neck");
            _head = Human(animator, HumanBodyBones.Head) ?? FindBone(visual, "head");
            Transform leftUpper = Human(animator, HumanBodyBones.LeftUpperArm) ?? FindBone(visual, "leftupperarm", "leftarm", "upperarm_l");
            Transform leftLower = Human(animator, HumanBodyBones.LeftLowerArm) ?? FindBone(visual, "leftlowerarm", "leftforearm", "forearm_l");
            Transform rightUpper = Human(animator, HumanBodyBones.RightUpperArm) ?? FindBone(visual, "rightupperarm", "rightarm", "upperarm_r");
            Transform rightLower = Human(animator, HumanBodyBones.RightLowerArm) ?? FindBone(visual, "rightlowerarm", "rightforearm", "forearm_r");
            _leftHand = Human(animator, HumanBodyBones.LeftHand) ?? FindBone(visual, "lefthand", "hand_l");
            _rightHand = Human(animator, HumanBodyBones.RightHand) ?? FindBone(visual, "righthand", "hand_r");
            Transform leftUpperLeg = Human(animator, HumanBodyBones.LeftUpperLeg) ?? FindBone(visual, "leftupperleg", "leftthigh", "thigh_l");
            Transform leftLowerLeg = Human(animator, HumanBodyBones.LeftLowerLeg) ?? FindBone(visual, "leftlowerleg", "leftshin", "calf_l");
            Transform rightUpperLeg = Human(animator, HumanBodyBones.RightUpperLeg) ?? FindBone(visual, "rightupperleg", "rightthigh", "thigh_r");
            Transform rightLowerLeg = Human(animator, HumanBodyBones.RightLowerLeg) ?? FindBone(visual, "rightlowerleg", "rightshin", "calf_r");
            _leftFoot = Human(animator, HumanBodyBones.LeftFoot) ?? FindBone(visual, "leftfoot", "foot_l");
            _rightFoot = Human(animator, HumanBodyBones.RightFoot) ?? FindBone(visual, "rightfoot", "foot_r");

            // Wrappers are created even for null transforms so the layers can call them without
            // checking each bone.
            _hips = new BoneOffset(hips);
            _spine = new BoneOffset(spine);
            _chest = new BoneOffset(chest);
            _neck = new BoneOffset(neck);
            _leftUpper = new BoneOffset(leftUpper);
            _leftLower = new BoneOffset(leftLower);
            _rightUpper = new BoneOffset(rightUpper);
            _rightLower = new BoneOffset(rightLower);
            _leftUpperLeg = new BoneOffset(leftUpperLeg);
            _leftLowerLeg = new BoneOffset(leftLowerLeg);
            _rightUpperLeg = new BoneOffset(rightUpperLeg);
            _rightLowerLeg = new BoneOffset(rightLowerLeg);
            // The spine flag is true only when spine, chest and neck were all found; arms and legs
            // only when both upper bones of the pair were.
            ModLog.Info("Player flight pose bones hips=" + (hips != null) + " spine=" + (spine != null && chest != null && neck != null) + " arms=" + (leftUpper != null && rightUpper != null) + " legs=" + (leftUpperLeg != null && rightUpperLeg != null));
        }

        internal void SetFlying(bool flying)
        {
            _flying = flying;
        }

        /// <summary>
        /// Leaving Glide and Climb drops the cached airborne frame, so a later bow frame in the air
        /// cannot reuse a torso and leg pose from an earlier flight.
        /// </summary>
        internal void SetState(WingFlightState state)
        {
            _state = state;
            if (state != WingFlightState.Glide && state != WingFlightState.Climb)
            {
                _airborneLowerBodyCached = false;
            }
        }

        /// <summary>
        /// Stored only; it takes effect on the next LateUpdate, scaled by the flight weight.
        /// </summary>
        internal void SetFlightAttitude(float pitch, float bank)
        {
            _flightPitch = pitch;
            _flightBank = bank;
        }

        /// <summary>
        /// Backdates the start so a cast already under way resumes mid-pose: with duration 2,
        /// elapsed 0.5 and Time.time 10, the start becomes 9.5 and progress reads 0.25 on the next
        /// frame. The 0.05 s floor keeps progress from dividing by zero.
        /// </summary>
        internal void StartNidhoggCast(float duration, float elapsed)
        {
            _nidhoggCastDuration = Mathf.Max(0.05f, duration);
            _nidhoggCastStartedAt = Time.time - Mathf.Clamp(elapsed, 0f, _nidhoggCastDuration);
        }

        /// <summary>
        /// Backdates the start by elapsed, negative elapsed counting as zero; the attack stays
        /// active until CancelTyrAttack or until TyrAttackProgress sees no attack state for 0.16 s.
        /// </summary>
        internal void StartTyrAttack(bool leftWing, bool airborne, float elapsed)
        {
            _tyrAttackActive = true;
            _tyrLeftWing = leftWing;
            _tyrAirborne = airborne;
            _tyrAttackStartedAt = Time.time - Mathf.Max(0f, elapsed);
        }

        /// <summary>
        /// Clearing the flag makes the Tyr target weight zero, so the pose eases out over about
        /// 0.11 s rather than snapping.
        /// </summary>
        internal void CancelTyrAttack()
        {
            _tyrAttackActive = false;
            _tyrAttackStartedAt = -1f;
        }

        private void LateUpdate()
        {
            // Undoing last frame's offsets first keeps them from stacking on bones the animator
            // did not rewrite this frame.
            RestoreLastOffsets();
            float blendSeconds = Mathf.Max(0.05f, WingConfig.FlightPoseBlendSeconds.Value);
            // With FlightPoseBlendSeconds at 0.25 the step is deltaTime / 0.25, so a full 0 to 1
            // swing takes 0.25 s at any frame rate; the 0.05 floor keeps the step finite.
            _blend = Mathf.MoveTowards(_blend, _flying ? 1f : 0f, Time.deltaTime / blendSeconds);
            bool airborne = _owner != null
                && (_state == WingFlightState.Glide || _state == WingFlightState.Climb);
            // Bow arms are kept only in the air while a bow weapon is drawn or attacking.
            bool preserveBowArms = airborne && IsBowCombat(_owner);
            Quaternion leftUpperWorld = Quaternion.identity;
            Quaternion leftLowerWorld = Quaternion.identity;
            Quaternion rightUpperWorld = Quaternion.identity;
            Quaternion rightLowerWorld = Quaternion.identity;
            Quaternion neckWorld = Quaternion.identity;
            // Captured from the animated pose before any layer moves the torso, so
            // PreserveAirborneBowFrame can put the arms and neck back to these world rotations.
            if (preserveBowArms)
            {
                leftUpperWorld = _leftUpper?.Bone != null ? _leftUpper.Bone.rotation : Quaternion.identity;
                leftLowerWorld = _leftLower?.Bone != null ? _leftLower.Bone.rotation : Quaternion.identity;
                rightUpperWorld = _rightUpper?.Bone != null ? _rightUpper.Bone.rotation : Quaternion.identity;
                rightLowerWorld = _rightLower?.Bone != null ? _rightLower.Bone.rotation : Quaternion.identity;
                neckWorld = _neck?.Bone != null ? _neck.Bone.rotation : Quaternion.identity;
            }
            // Any attack in the air counts here, not just bow attacks; _owner is non-null whenever
            // airborne is true.
            bool rangedCombat = airborne && (_owner.IsDrawingBow() || _owner.InAttack());
            _combatBlend = Mathf.MoveTowards(_combatBlend, rangedCombat ? 1f : 0f, Time.deltaTime / blendSeconds);
            // With no cast the progress is 1, and NidhoggPoseBlend(1) is 0, so the cast weight
            // settles at zero.
            float castProgress = _nidhoggCastStartedAt < 0f ? 1f : Mathf.Clamp01((Time.time - _nidhoggCastStartedAt) / Mathf.Max(0.05f, _nidhoggCastDuration));
            float targetNidhoggBlend = NidhoggPoseBlend(castProgress);
            // A full swing of the cast weight takes 0.1 s.
            _nidhoggBlend = Mathf.MoveTowards(_nidhoggBlend, targetNidhoggBlend, Time.deltaTime / 0.1f);
            if (castProgress >= 1f && _nidhoggBlend <= 0.0001f)
            {
                _nidhoggCastStartedAt = -1f;
            }
            // TyrAttackProgress can end the attack itself, so it must run before _tyrAttackActive
            // is read on the next line.
            float tyrProgress = TyrAttackProgress();
            float targetTyrBlend = _tyrAttackActive ? TyrPoseBlend(tyrProgress) : 0f;
            _tyrBlend = Mathf.MoveTowards(_tyrBlend, targetTyrBlend, Time.deltaTime / 0.11f);
            // Nothing to layer, so the animated pose stays as is; in the air it is still cached
            // unless the bow freeze is active, so a bow draw starting later has a fresh torso and
            // leg frame.
            if ((_blend <= 0.0001f && _combatBlend <= 0.0001f && _nidhoggBlend <= 0.0001f && _tyrBlend <= 0.0001f) || _owner == null)
            {
                if (airborne && !preserveBowArms)
                {
                    CacheAirborneBodyFrame();
                }
                return;
            }

            if (_blend > 0.0001f)
            {
                // Hip pitch is the configured angle minus flight pitch, scaled by the weight: with
                // a configured 70, pitch 10 and weight 0.5 the hips tip 30 degrees around the
                // owner's right axis, combined with bank times weight around forward.
                Quaternion body = Quaternion.AngleAxis((WingConfig.FlightBodyPitchDegrees.Value - _flightPitch) * _blend, _owner.transform.right)
                    * Quaternion.AngleAxis(_flightBank * _blend, _owner.transform.forward);
                _hips?.Apply(body);

                Vector3 right = _owner.transform.right;
                Vector3 forward = _owner.transform.forward;
                // The owner's forward turned by bank around forward and by -pitch around right;
                // the torso chain aims along it and the limbs trail opposite to it.
                Vector3 flightForward = (Quaternion.AngleAxis(-_flightPitch, _owner.transform.right) * Quaternion.AngleAxis(_flightBank, _owner.transform.forward) * forward).normalized;
                // Parents are pointed before children because rotating a parent moves every child
                // position the next PointBone reads; weights rise from 0.82 to 0.92 up the chain.
                PointBone(_spine, _chest?.Bone, flightForward, _blend * 0.82f);
                PointBone(_chest, _neck?.Bone, flightForward, _blend * 0.88f);
                PointBone(_neck, _head, flightForward, _blend * 0.92f);

                // Arms trail behind the flight direction, splayed outward by 0.14 of the right
                // vector; the legs below use a narrower 0.055 splay.
                Vector3 leftArms = (-flightForward - right * 0.14f).normalized;
                Vector3 rightArms = (-flightForward + right * 0.14f).normalized;
                PointBone(_leftUpper, _leftLower?.Bone, leftArms, _blend);
                PointBone(_rightUpper, _rightLower?.Bone, rightArms, _blend);
                PointBone(_leftLower, _leftHand, leftArms, _blend);
                PointBone(_rightLower, _rightHand, rightArms, _blend);

                Vector3 leftLegs = (-flightForward - right * 0.055f).normalized;
                Vector3 rightLegs = (-flightForward + right * 0.055f).normalized;
                PointBone(_leftUpperLeg, _leftLowerLeg?.Bone, leftLegs, _blend * 0.92f);
                PointBone(_rightUpperLeg, _rightLowerLeg?.Bone, rightLegs, _blend * 0.92f);
                PointBone(_leftLowerLeg, _leftFoot, leftLegs, _blend * 0.96f);
                PointBone(_rightLowerLeg, _rightFoot, rightLegs, _blend * 0.96f);
            }

            // The cast pose and then the attack pose are laid over whatever flight pose was
            // applied, so both read bone positions already moved by it.
            if (_nidhoggBlend > 0.0001f)
            {
                ApplyNidhoggCastPose(_nidhoggBlend, castProgress);
            }

            if (_tyrBlend > 0.0001f)
            {
                ApplyTyrAttackPose(_tyrBlend, tyrProgress);
            }

            // The bow freeze needs a cached frame; until one exists this falls through to the
            // combat correction. Returning here skips caching, so the stored frame stays the last
            // one taken outside the freeze.
            if (preserveBowArms && _airborneLowerBodyCached)
            {
                PreserveAirborneBowFrame(leftUpperWorld, leftLowerWorld, rightUpperWorld, rightLowerWorld, neckWorld);
                return;
            }

            if (_combatBlend > 0.0001f)
            {
                StabilizeCombatTorso(_combatBlend);
            }

            // Cached after every layer, so the stored frame includes this frame's flight, cast,
            // attack and combat offsets.
            if (airborne)
            {
                CacheAirborneBodyFrame();
            }
        }

        /// <summary>
        /// Yaws the spine around the owner's up axis so the horizontal shoulder line lies at right
        /// angles to horizontal travel, then puts the upper arms and neck back to their earlier
        /// world rotations so only the torso turns.
        /// </summary>
        private void StabilizeCombatTorso(float blend)
        {
            if (_spine?.Bone == null || _leftUpper?.Bone == null || _rightUpper?.Bone == null)
            {
                return;
            }
            Vector3 up = _owner.transform.up;
            Vector3 worldShoulders = Vector3.ProjectOnPlane(_rightUpper.Bone.position - _leftUpper.Bone.position, up);
            Vector3 velocity = Vector3.ProjectOnPlane(_owner.GetVelocity(), up);
            // Below 0.1 units per second of horizontal speed (0.01 squared) the owner's facing
            // stands in for travel direction.
            if (velocity.sqrMagnitude < 0.01f)
            {
                velocity = Vector3.ProjectOnPlane(_owner.transform.forward, up);
            }
            // Cross(up, travel) points to the right of travel, matching the left-to-right shoulder
            // vector measured above.
            Vector3 desiredShoulders = Vector3.Cross(up, velocity.normalized);
            if (worldShoulders.sqrMagnitude < 0.0001f || desiredShoulders.sqrMagnitude < 0.0001f)
            {
                return;
            }
            float correction = Vector3.SignedAngle(worldShoulders.normalized, desiredShoulders.normalized, up);
            // The turn is capped at 95 degrees either way and then weighted: a 120 degree mismatch
            // at weight 0.5 becomes 47.5 degrees.
            correction = Mathf.Clamp(correction, -95f, 95f) * blend;
            if (Mathf.Abs(correction) < 0.05f)
            {
                return;
            }
            // Taken before the spine turns, since turning it carries the arms and neck with it.
            Quaternion leftRotation = _leftUpper.Bone.rotation;
            Quaternion rightRotation = _rightUpper.Bone.rotation;
            Quaternion neckRotation = _neck?.Bone != null ? _neck.Bone.rotation : Quaternion.identity;
            _spine.Apply(Quaternion.AngleAxis(correction, up));
            _leftUpper.SetWorldRotation(leftRotation);
            _rightUpper.SetWorldRotation(rightRotation);
            if (_neck?.Bone != null)
            {
                _neck.SetWorldRotation(neckRotation);
            }
        }

        /// <summary>
        /// Maps cast progress to a target weight: a slow rise to 0.30 by 0.24, a rise to 1 by 0.52,
        /// a hold until 0.68 and a fall to 0 at 1. At progress 0.12 InverseLerp gives 0.5, and
        /// SmoothStep from 0 to 0.30 at 0.5 yields 0.15.
        /// </summary>
        private static float NidhoggPoseBlend(float progress)
        {
            if (progress < 0.24f)
            {
                return Mathf.SmoothStep(0f, 0.30f, Mathf.InverseLerp(0f, 0.24f, progress));
            }
            if (progress < 0.52f)
            {
                return Mathf.SmoothStep(0.30f, 1f, Mathf.InverseLerp(0.24f, 0.52f, progress));
            }
            if (progress < 0.68f)
            {
                return 1f;
            }
            return 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.68f, 1f, progress));
        }

        /// <summary>
        /// Prefers the wing animator's normalized time for an attack state, checking the next state
        /// during a transition so progress is available as soon as the crossfade begins. Without
        /// either, elapsed time over 1.2667 s stands in for progress for up to 0.16 s (0.08 s gives
        /// about 0.063), after which the attack is ended and 1 is returned.
        /// </summary>
        private float TyrAttackProgress()
        {
            if (!_tyrAttackActive || _wingAnimator == null)
            {
                return 1f;
            }
            AnimatorStateInfo info = _wingAnimator.GetCurrentAnimatorStateInfo(0);
            bool tyrState = IsTyrAttackState(info);
            if (!tyrState && _wingAnimator.IsInTransition(0))
            {
                AnimatorStateInfo next = _wingAnimator.GetNextAnimatorStateInfo(0);
                if (IsTyrAttackState(next))
                {
                    info = next;
                    tyrState = true;
                }
            }
            if (tyrState)
            {
                // Clamped because normalizedTime keeps growing past 1 while a state stays active.
                return Mathf.Clamp01(info.normalizedTime);
            }
            float elapsed = Time.time - _tyrAttackStartedAt;
            if (elapsed < 0.16f)
            {
                return Mathf.Clamp01(elapsed / 1.2667f);
            }
            _tyrAttackActive = false;
            _tyrAttackStartedAt = -1f;
            return 1f;
        }

        private static bool IsTyrAttackState(AnimatorStateInfo state)
        {
            int hash = state.shortNameHash;
            return hash == GroundAttackRightHash
                || hash == GroundAttackLeftHash
                || hash == GlideAttackRightHash
                || hash == GlideAttackLeftHash;
        }

        /// <summary>
        /// Eases in up to BladeAttackHoldNormalizedTime, holds full weight until holdEnd, then
        /// eases out to 0 at progress 1; the airborne hold ends earlier than the ground one.
        /// </summary>
        private float TyrPoseBlend(float progress)
        {
            float holdEnd = _tyrAirborne ? 0.5131579f : 0.59210527f;
            if (progress < WingVisualController.BladeAttackHoldNormalizedTime)
            {
                return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, WingVisualController.BladeAttackHoldNormalizedTime, progress));
            }
            if (progress <= holdEnd)
            {
                return 1f;
            }
            return 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(holdEnd, 1f, progress));
        }

        private void ApplyTyrAttackPose(float blend, float progress)
        {
            float holdEnd = _tyrAirborne ? 0.5131579f : 0.59210527f;
            // motion runs 0 to 1 across the hold window only, so the arm keeps its start direction
            // during the ease-in and its end direction during the ease-out.
            float motion = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(WingVisualController.BladeAttackHoldNormalizedTime, holdEnd, progress));
            Vector3 up = _owner.transform.up;
            Vector3 aim = Vector3.ProjectOnPlane(_owner.GetAimDir(_owner.GetEyePoint()), up);
            // Aim nearly straight up or down leaves almost nothing after flattening, so the
            // owner's facing is used instead.
            if (aim.sqrMagnitude < 0.001f)
            {
                aim = _owner.transform.forward;
            }
            aim.Normalize();
            Vector3 side = Vector3.Cross(up, aim).normalized;
            // The left-wing attack twists with a positive angle around up and the right-wing one
            // with a negative angle, 38 degrees at the chest over 30 at the spine.
            float twistSign = _tyrLeftWing ? 1f : -1f;
            Quaternion neckRotation = _neck?.Bone != null ? _neck.Bone.rotation : Quaternion.identity;
            _spine?.Apply(Quaternion.AngleAxis(twistSign * 30f * blend, up));
            _chest?.Apply(Quaternion.AngleAxis(twistSign * 38f * blend, up));
            if (_neck?.Bone != null)
            {
                // The neck is pulled back toward its pre-twist world rotation by 96 percent of the
                // weight, so the head barely follows the torso.
                _neck.SetWorldRotation(Quaternion.Slerp(_neck.Bone.rotation, neckRotation, blend * 0.96f));
            }

            // passDirection mirrors every sideways component, so left and right attacks sweep
            // across in opposite directions; the start lies on one side of the aim and the end on
            // the other.
            float passDirection = _tyrLeftWing ? -1f : 1f;
            Vector3 activeStart = (-aim * 0.34f - side * passDirection * 0.62f - up * 0.20f).normalized;
            Vector3 activeHand = (aim * 0.16f - side * passDirection * 0.46f - up * 0.57f).normalized;
            Vector3 activeEnd = (aim * 0.90f + side * passDirection * 0.30f - up * 0.06f).normalized;
            Vector3 activeHandEnd = (aim * 0.96f + side * passDirection * 0.18f - up * 0.02f).normalized;
            // Slerp between unit directions moves along the arc between them, so motion 0.5 gives
            // roughly the midway direction.
            Vector3 activeUpper = Vector3.Slerp(activeStart, activeEnd, motion).normalized;
            Vector3 activeLower = Vector3.Slerp(activeHand, activeHandEnd, motion).normalized;
            BoneOffset activeUpperBone = _tyrLeftWing ? _leftUpper : _rightUpper;
            BoneOffset activeLowerBone = _tyrLeftWing ? _leftLower : _rightLower;
            Transform activePointChild = _tyrLeftWing ? _leftLower?.Bone : _rightLower?.Bone;
            Transform activeHandChild = _tyrLeftWing ? _leftHand : _rightHand;
            PointBone(activeUpperBone, activePointChild, activeUpper, blend);
            PointBone(activeLowerBone, activeHandChild, activeLower, blend);

            BoneOffset restUpper = _tyrLeftWing ? _rightUpper : _leftUpper;
            BoneOffset restLower = _tyrLeftWing ? _rightLower : _leftLower;
            Transform restPointChild = _tyrLeftWing ? _rightLower?.Bone : _leftLower?.Bone;
            Transform restHandChild = _tyrLeftWing ? _rightHand : _leftHand;
            // The resting arm points mostly downward and follows only partly, at 0.58 and 0.48 of
            // the weight.
            Vector3 restUpperDir = (-aim * 0.22f + side * passDirection * 0.28f - up * 0.60f).normalized;
            Vector3 restLowerDir = (-aim * 0.06f + side * passDirection * 0.20f - up * 0.84f).normalized;
            PointBone(restUpper, restPointChild, restUpperDir, blend * 0.58f);
            PointBone(restLower, restHandChild, restLowerDir, blend * 0.48f);
        }

        private void ApplyNidhoggCastPose(float blend, float progress)
        {
            Vector3 up = _owner.transform.up;
            Vector3 forward = _owner.transform.forward;
            Vector3 right = _owner.transform.right;
            // raised tracks the 0.24 to 0.52 window in which NidhoggPoseBlend climbs from 0.30 to
            // 1, moving the pose from its gathered start to its raised end.
            float raised = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.24f, 0.52f, progress));
            // At weight 1 the hips drop 0.06 units at the start and 0.44 when fully raised; at
            // weight 0.5 and raised 0.5 the drop is 0.25 × 0.5 = 0.125.
            float crouch = Mathf.Lerp(0.06f, 0.44f, raised) * blend;
            _hips?.ApplyWorldPositionOffset(-up * crouch);
            // Hip pitch around right moves from -7 to 18 degrees as the pose rises, scaled by the
            // weight.
            _hips?.Apply(Quaternion.AngleAxis(Mathf.Lerp(-7f, 18f, raised) * blend, right));
            Vector3 lowChest = (forward * 0.28f + up * 0.96f).normalized;
            Vector3 highChest = (forward * 0.995f - up * 0.10f).normalized;
            // The torso starts pointing mostly up with a slight forward lean and ends pointing
            // almost straight forward, slightly down.
            Vector3 cast = Vector3.Slerp(lowChest, highChest, raised).normalized;
            PointBone(_spine, _chest?.Bone, cast, blend * 0.95f);
            PointBone(_chest, _neck?.Bone, cast, blend);
            PointBone(_neck, _head, Vector3.Slerp((forward * 0.45f + up * 0.89f).normalized, (forward * 0.98f + up * 0.18f).normalized, raised), blend * 0.92f);

            Vector3 castHand = (-forward * 0.42f + up * 0.86f + right * 0.12f).normalized;
            Vector3 gatherRightUpper = (forward * 0.20f - up * 1.00f).normalized;
            // The right arm moves from up and back toward down and slightly forward; the upper and
            // lower bones get small opposite sideways nudges.
            Vector3 gatherRightHand = Vector3.Slerp(castHand, gatherRightUpper, raised).normalized;
            PointBone(_rightUpper, _rightLower?.Bone, (gatherRightHand + right * 0.10f).normalized, blend);
            PointBone(_rightLower, _rightHand, (gatherRightHand - right * 0.04f).normalized, blend);

            // The left arm stays back and down for the whole cast; its direction does not follow
            // raised.
            Vector3 mountedLeft = (-forward * 0.62f - up * 0.38f - right * 0.20f).normalized;
            PointBone(_leftUpper, _leftLower?.Bone, mountedLeft, blend * 0.92f);
            PointBone(_leftLower, _leftHand, (-forward * 0.38f - up * 0.72f).normalized, blend * 0.88f);

            // Legs start straight down and bend toward a crouch as raised rises, the right thigh
            // reaching further forward than the left.
            Vector3 crouchedLeftLeg = Vector3.Slerp(-up, (forward * 0.22f - up * 0.86f - right * 0.14f).normalized, raised);
            Vector3 crouchedRightLeg = Vector3.Slerp(-up, (forward * 0.68f - up * 0.50f + right * 0.12f).normalized, raised);
            PointBone(_leftUpperLeg, _leftLowerLeg?.Bone, crouchedLeftLeg, blend);
            PointBone(_rightUpperLeg, _rightLowerLeg?.Bone, crouchedRightLeg, blend);
            PointBone(_leftLowerLeg, _leftFoot, Vector3.Slerp(-up, (-forward * 0.72f - up * 0.22f).normalized, raised), blend * 0.98f);
            PointBone(_rightLowerLeg, _rightFoot, Vector3.Slerp(-up, (-forward * 0.08f - up * 0.96f).normalized, raised), blend * 0.98f);
        }

        /// <summary>
        /// Requires a weapon whose shared attack data is flagged as a bow draw plus an active draw
        /// or attack; no weapon gives false.
        /// </summary>
        private static bool IsBowCombat(Player owner)
        {
            ItemDrop.ItemData weapon = owner?.GetCurrentWeapon();
            return weapon != null
                && weapon.m_shared.m_attack.m_bowDraw
                && (owner.IsDrawingBow() || owner.InAttack());
        }

        /// <summary>
        /// Stores local rotations, which stay valid as the owner moves or turns. Does nothing
        /// unless hips, spine, chest and all four leg bones exist, so a true cache flag means
        /// PreserveAirborneBowFrame finds each of them.
        /// </summary>
        private void CacheAirborneBodyFrame()
        {
            if (_hips?.Bone == null || _spine?.Bone == null || _chest?.Bone == null
                || _leftUpperLeg?.Bone == null || _leftLowerLeg?.Bone == null
                || _rightUpperLeg?.Bone == null || _rightLowerLeg?.Bone == null)
            {
                return;
            }

            _airborneHipsLocal = _hips.Bone.localRotation;
            _airborneSpineLocal = _spine.Bone.localRotation;
            _airborneChestLocal = _chest.Bone.localRotation;
            _airborneLeftUpperLegLocal = _leftUpperLeg.Bone.localRotation;
            _airborneLeftLowerLegLocal = _leftLowerLeg.Bone.localRotation;
            _airborneRightUpperLegLocal = _rightUpperLeg.Bone.localRotation;
            _airborneRightLowerLegLocal = _rightLowerLeg.Bone.localRotation;
            _airborneLowerBodyCached = true;
        }

        /// <summary>
        /// Parents are set before children: torso and legs take their cached locals first, then
        /// arms and neck take world rotations captured before this frame's layers. The result holds
        /// the torso and legs from the last cached airborne frame with the animated bow arms and
        /// neck on top.
        /// </summary>
        private void PreserveAirborneBowFrame(
            Quaternion leftUpperWorld,
            Quaternion leftLowerWorld,
            Quaternion rightUpperWorld,
            Quaternion rightLowerWorld,
            Quaternion neckWorld)
        {
            _hips.SetLocalRotation(_airborneHipsLocal);
            _spine.SetLocalRotation(_airborneSpineLocal);
            _chest.SetLocalRotation(_airborneChestLocal);
            _leftUpperLeg.SetLocalRotation(_airborneLeftUpperLegLocal);
            _leftLowerLeg.SetLocalRotation(_airborneLeftLowerLegLocal);
            _rightUpperLeg.SetLocalRotation(_airborneRightUpperLegLocal);
            _rightLowerLeg.SetLocalRotation(_airborneRightLowerLegLocal);
            _leftUpper?.SetWorldRotation(leftUpperWorld);
            _leftLower?.SetWorldRotation(leftLowerWorld);
            _rightUpper?.SetWorldRotation(rightUpperWorld);
            _rightLower?.SetWorldRotation(rightLowerWorld);
            _neck?.SetWorldRotation(neckWorld);
        }

        /// <summary>
        /// Rotates bone in world space so the direction to child turns toward desiredDirection by
        /// the fraction blend: a 90 degree difference at blend 0.5 turns it 45 degrees. A null bone
        /// or child, or a child sitting on the bone, leaves it untouched.
        /// </summary>
        private static void PointBone(BoneOffset bone, Transform child, Vector3 desiredDirection, float blend)
        {
            if (bone?.Bone == null || child == null)
            {
                return;
            }
            Vector3 current = child.position - bone.Bone.position;
            if (current.sqrMagnitude < 0.0001f)
            {
                return;
            }
            Quaternion offset = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(current.normalized, desiredDirection), blend);
            bone.Apply(offset);
        }

        private void RestoreLastOffsets()
        {
            // Reverse order gives each animated bone back its exact authored local rotation.
            _neck?.Restore();
            _chest?.Restore();
            _spine?.Restore();
            _leftLower?.Restore();
            _rightLower?.Restore();
            _leftUpper?.Restore();
            _rightUpper?.Restore();
            _leftLowerLeg?.Restore();
            _rightLowerLeg?.Restore();
            _leftUpperLeg?.Restore();
            _rightUpperLeg?.Restore();
            // Hips also carry the crouch position offset from the cast pose, which Restore reverts
            // along with rotation.
            _hips?.Restore();
        }

        /// <summary>
        /// Only humanoid animators map bones; for others this returns null so callers fall back to
        /// FindBone.
        /// </summary>
        private static Transform Human(Animator animator, HumanBodyBones bone)
        {
            return animator != null && animator.isHuman ? animator.GetBoneTransform(bone) : null;
        }

        /// <summary>
        /// Candidates are tried in the given order, and within each the first transform in
        /// hierarchy order whose normalized name equals or ends with the candidate wins; inactive
        /// children and the visual root are searched too. A prefixed name passes the suffix test,
        /// as "Rig:LeftArm" normalizes to "rigleftarm".
        /// </summary>
        private static Transform FindBone(GameObject visual, params string[] candidates)
        {
            Transform[] transforms = visual.GetComponentsInChildren<Transform>(true);
            foreach (string candidate in candidates)
            {
                foreach (Transform transform in transforms)
                {
                    string name = Normalize(transform.name);
                    if (name == Normalize(candidate) || name.EndsWith(Normalize(candidate)))
                    {
                        return transform;
                    }
                }
            }
            return null;
        }

        private static string Normalize(string value)
        {
            // Keeps letters and digits, lowercased, so "Upperarm_L" and "upperarm_l" both become
            // "upperarml".
            return new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        /// <summary>
        /// Reverts pending offsets so a disabled component does not leave its last pose on the
        /// bones.
        /// </summary>
        private void OnDisable()
        {
            RestoreLastOffsets();
        }

        /// <summary>
        /// Records, per bone, the local rotation and position from before the frame's first offset
        /// and the value after its last, so Restore can tell whether the animator has since
        /// overwritten the bone.
        /// </summary>
        private sealed class BoneOffset
        {
            internal readonly Transform Bone;
            private Quaternion _beforeLocal;
            private Quaternion _appliedLocal;
            private bool _pending;
            private Vector3 _beforeLocalPosition;
            private Vector3 _appliedLocalPosition;
            private bool _positionPending;

            internal BoneOffset(Transform bone)
            {
                Bone = bone;
            }

            /// <summary>
            /// Pre-multiplying applies the offset in world space around the bone's own pivot,
            /// whatever the parent's orientation.
            /// </summary>
            internal void Apply(Quaternion worldOffset)
            {
                if (Bone == null)
                {
                    return;
                }
                CaptureRotation();
                Bone.rotation = worldOffset * Bone.rotation;
                _appliedLocal = Bone.localRotation;
            }

            internal void SetWorldRotation(Quaternion worldRotation)
            {
                if (Bone == null)
                {
                    return;
                }
                CaptureRotation();
                Bone.rotation = worldRotation;
                _appliedLocal = Bone.localRotation;
            }

            internal void SetLocalRotation(Quaternion localRotation)
            {
                if (Bone == null)
                {
                    return;
                }
                CaptureRotation();
                Bone.localRotation = localRotation;
                _appliedLocal = Bone.localRotation;
            }

            /// <summary>
            /// Converts the world offset into the parent's space, scale included, and adds it to
            /// the local position; without a parent there is nothing to convert into, so it does
            /// nothing.
            /// </summary>
            internal void ApplyWorldPositionOffset(Vector3 worldOffset)
            {
                if (Bone == null || Bone.parent == null)
                {
                    return;
                }
                if (!_positionPending)
                {
                    _beforeLocalPosition = Bone.localPosition;
                    _positionPending = true;
                }
                Bone.localPosition += Bone.parent.InverseTransformVector(worldOffset);
                _appliedLocalPosition = Bone.localPosition;
            }

            /// <summary>
            /// Only the first change in a frame records the before value; later changes stack on
            /// top and still restore to that first value.
            /// </summary>
            private void CaptureRotation()
            {
                if (_pending)
                {
                    return;
                }
                _beforeLocal = Bone.localRotation;
                _pending = true;
            }

            /// <summary>
            /// Reverts only when the bone still holds what was last applied, within 0.05 degrees or
            /// 0.001 units; if the animator wrote a new value since, that value is kept. Pending
            /// flags clear either way so the next frame captures afresh.
            /// </summary>
            internal void Restore()
            {
                if (Bone == null)
                {
                    return;
                }
                if (_pending)
                {
                    if (Quaternion.Angle(Bone.localRotation, _appliedLocal) < 0.05f)
                    {
                        Bone.localRotation = _beforeLocal;
                    }
                    _pending = false;
                }
                if (_positionPending)
                {
                    if ((Bone.localPosition - _appliedLocalPosition).sqrMagnitude < 0.000001f)
                    {
                        Bone.localPosition = _beforeLocalPosition;
                    }
                    _positionPending = false;
                }
            }
        }
    }
}
