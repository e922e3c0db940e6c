using UnityEngine;

namespace WingsOfTheForgottenGods.Visuals
{
    /// <summary>
    /// Drives the playback speed of a cast animation on a given animator.
    /// The animation runs slowed down and is held still during a short beat.
    /// Normal speed is restored when the cast ends or the driver is disabled.
    /// </summary>
    internal sealed class NidhoggCastAnimationDriver : MonoBehaviour
    {
        private Animator _animator;
        private float _startedAt;
        private float _duration;
        private bool _active;

        internal void Begin(Animator animator, float duration, float elapsed)
        {
            StopNow();
            _animator = animator;
            // Backdating the start lets a cast joined partway through keep its timeline; negative
            // elapsed counts as zero.
            _startedAt = Time.time - Mathf.Max(0f, elapsed);
            // A floor of 0.05 seconds keeps a zero or negative duration from ending the cast
            // before any frame plays.
            _duration = Mathf.Max(0.05f, duration);
            _active = _animator != null;
            // Applied now so the first frame already has the right speed, e.g. elapsed 1.0 starts
            // frozen.
            UpdateSpeed(Mathf.Max(0f, elapsed));
        }

        internal void StopNow()
        {
            if (_animator != null) _animator.speed = 1f;
            _animator = null;
            _active = false;
        }

        private void Update()
        {
            if (!_active || _animator == null) return;
            float elapsed = Time.time - _startedAt;
            if (elapsed >= _duration) { StopNow(); return; }
            UpdateSpeed(elapsed);
        }

        private void UpdateSpeed(float elapsed)
        {
            // Frozen from 0.78 to 1.30 seconds, otherwise 0.72 speed.
            bool holdBeat = elapsed >= 0.78f && elapsed < 1.30f;
            if (_animator != null) _animator.speed = holdBeat ? 0f : 0.72f;
        }

        /// <summary>
        /// Resets speed so a disabled driver never leaves the animator frozen or slowed.
        /// </summary>
        private void OnDisable() { StopNow(); }
    }
}
