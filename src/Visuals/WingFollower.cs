/*
 * Keeps a wing object posed on a player's anchor bone. SetAnchor computes a fixed rotation offset
 * between the anchor and the player's frame, preferably from the avatar's bind pose rather than
 * the current animated pose, and then parents the object to the player. Each LateUpdate places the
 * object at the anchor plus the configured offset, applies the configured rotation, and divides
 * out the owner's scale. Execution order 200 makes this LateUpdate run after default-order
 * components.
 */
using UnityEngine;

namespace WingsOfTheForgottenGods.Visuals
{
    [DefaultExecutionOrder(200)]
    internal sealed class WingFollower : MonoBehaviour
    {
        private Player _owner;
        internal Transform Anchor { get; private set; }
        /// <summary>
        /// Maps the anchor's frame to the player's frame, so Anchor.rotation times this value gives
        /// a player-aligned orientation that follows the bone.
        /// </summary>
        private Quaternion _playerFrameInAnchor;

        internal void SetAnchor(Player owner, Transform anchor, Animator bodyAnimator)
        {
            _owner = owner;
            // Falls back to the owner's transform when there is no anchor. If both are null, the
            // method returns early, leaving the previous offset and parent untouched.
            Anchor = anchor != null ? anchor : owner?.transform;
            if (Anchor == null)
            {
                return;
            }

            var playerRotation = owner != null ? owner.transform.rotation : transform.rotation;
            // playerBind expresses the player's rotation relative to the animator root. Using the
            // bind rotation makes the offset independent of whatever pose is animating at setup
            // time. The else branch uses the live anchor rotation instead.
            if (TryGetBindAnchorRotation(bodyAnimator, Anchor, out var anchorBind))
            {
                var playerBind = Quaternion.Inverse(bodyAnimator.transform.rotation) * playerRotation;
                _playerFrameInAnchor = Quaternion.Inverse(anchorBind) * playerBind;
            }
            else
            {
                _playerFrameInAnchor = Quaternion.Inverse(Anchor.rotation) * playerRotation;
            }

            // worldPositionStays is true, so reparenting keeps the current world pose. A null
            // owner leaves the object unparented.
            transform.SetParent(owner != null ? owner.transform : null, true);
        }

        private static bool TryGetBindAnchorRotation(
            Animator animator,
            Transform anchor,
            out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            if (animator == null || animator.avatar == null || !animator.avatar.isValid || anchor == null)
            {
                return false;
            }

            var skeleton = animator.avatar.humanDescription.skeleton;
            Transform current = anchor;
            while (current != null && current != animator.transform)
            {
                if (!TryFindBindRotation(skeleton, current.name, out var boneRotation))
                {
                    return false;
                }

                // Each parent's bind rotation is multiplied on the left, building a root-relative
                // rotation. For example, anchor under spine under root gives spineBind *
                // anchorBind.
                rotation = boneRotation * rotation;
                current = current.parent;
            }

            // Fails if any bone on the path has no skeleton entry, or if the walk reached null
            // without meeting the animator's transform.
            return current == animator.transform;
        }

        private static bool TryFindBindRotation(
            SkeletonBone[] skeleton,
            string transformName,
            out Quaternion rotation)
        {
            var key = StripNamespace(transformName);
            for (var index = 0; index < skeleton.Length; index++)
            {
                // Tries an exact ordinal match first, then a case-insensitive match after
                // stripping namespace prefixes. The first matching entry in array order wins.
                if (string.Equals(skeleton[index].name, transformName, System.StringComparison.Ordinal)
                    || string.Equals(StripNamespace(skeleton[index].name), key, System.StringComparison.OrdinalIgnoreCase))
                {
                    rotation = skeleton[index].rotation;
                    return true;
                }
            }

            rotation = Quaternion.identity;
            return false;
        }

        private static string StripNamespace(string name)
        {
            var separator = name.LastIndexOf(':');
            // Keeps the text after the last colon. A name with no colon is returned whole.
            return separator < 0 ? name : name.Substring(separator + 1);
        }

        internal void SetFlightAttitude(float pitch, float bank, bool powered)
        {
        }

        private void LateUpdate()
        {
            if (_owner == null || Anchor == null)
            {
                return;
            }

            var rotation = Anchor.rotation * _playerFrameInAnchor;
            var localOffset = new Vector3(
                Config.WingConfig.AttachRight.Value,
                Config.WingConfig.AttachUp.Value,
                -Config.WingConfig.AttachBack.Value);
            // The offset is expressed in the rotated wing frame, and AttachBack is negated so that
            // positive values move the wing along local -z.
            transform.position = Anchor.position + rotation * localOffset;
            transform.rotation = rotation * Quaternion.Euler(
                Config.WingConfig.AttachPitch.Value,
                Config.WingConfig.AttachYaw.Value,
                Config.WingConfig.AttachRoll.Value);

            // The scale has a floor of 0.001, and each owner axis is clamped to at least 0.0001
            // before dividing. The result is a world scale equal to the configured scale: scale 1
            // with an owner scale of 2 gives a local scale of 0.5.
            var scale = Mathf.Max(0.001f, Config.WingConfig.WingScale.Value);
            var ownerScale = _owner.transform.lossyScale;
            transform.localScale = new Vector3(
                scale / Mathf.Max(0.0001f, Mathf.Abs(ownerScale.x)),
                scale / Mathf.Max(0.0001f, Mathf.Abs(ownerScale.y)),
                scale / Mathf.Max(0.0001f, Mathf.Abs(ownerScale.z)));
        }
    }
}
