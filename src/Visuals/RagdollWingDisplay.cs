/*
 * Keeps a wing rig on a dead wearer's ragdoll. One component polls each frame until the network
 * state yields a wing definition for its ragdoll, then hands the definition to the attach routine,
 * and destroys itself if nothing arrives within three seconds of Initialize. The follower places
 * its transform relative to an anchor bone every late update, reading the config values again each
 * frame.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Network;

namespace WingsOfTheForgottenGods.Visuals
{
    // Attaches a wing rig to the ragdoll of a dead wing wearer.
    internal sealed class RagdollWingNetworkDisplay : MonoBehaviour
    {
        Ragdoll _ragdoll;
        bool _attached;
        float _giveUpAt;

        internal void Initialize(Ragdoll ragdoll)
        {
            _ragdoll = ragdoll;
            // The three-second wait starts at this call.
            _giveUpAt = Time.time + 3f;
        }

        void Update()
        {
            if (_attached || _ragdoll == null) return;

            if (WingNetworkState.TryReadRagdollEquipment(_ragdoll, out var definition))
            {
                // A false result leaves _attached unset, so reading and attaching are tried again
                // next frame.
                _attached = WingRagdollVisual.Attach(_ragdoll, definition);
                return;
            }

            if (Time.time >= _giveUpAt)
            {
                Destroy(this);
            }
        }
    }

    // Follows the anchor bone, applying the configured attachment offset, rotation and scale.
    internal sealed class RagdollWingFollower : MonoBehaviour
    {
        Transform _root;
        Transform _anchor;
        Quaternion _rootFrameInAnchor;

        internal void Initialize(Transform root, Transform anchor)
        {
            _root = root;
            _anchor = anchor != null ? anchor : root;
            // Stores the root's rotation relative to the anchor so later frames can rebuild that
            // frame from the moving bone. When the anchor is null it falls back to the root, which
            // makes this the identity.
            _rootFrameInAnchor = Quaternion.Inverse(_anchor.rotation) * root.rotation;
        }

        void LateUpdate()
        {
            if (_root == null || _anchor == null) return;

            var orientation = _anchor.rotation * _rootFrameInAnchor;
            // AttachBack is negated because Unity's forward is +Z. With Right 0.1, Up 0.2 and Back
            // 0.3, the offset is (0.1, 0.2, -0.3) in the anchor's frame.
            var offset = new Vector3(
                WingConfig.AttachRight.Value,
                WingConfig.AttachUp.Value,
                -WingConfig.AttachBack.Value);

            transform.position = _anchor.position + orientation * offset;
            transform.rotation = orientation * Quaternion.Euler(
                WingConfig.AttachPitch.Value,
                WingConfig.AttachYaw.Value,
                WingConfig.AttachRoll.Value);
            // The clamp stops a zero or negative configured scale from collapsing or mirroring the
            // rig.
            transform.localScale = Vector3.one * Mathf.Max(0.001f, WingConfig.WingScale.Value);
        }
    }
}
