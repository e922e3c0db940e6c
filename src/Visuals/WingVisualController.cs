/*
 * Plays the wing prefab's animations for one player as the flight state changes, and publishes
 * each choice through WingNetworkState so remote copies can replay it with ApplyNetworkAnimation
 * and an elapsed-time offset. Create must run first. It builds the prefab under the player,
 * attaches the follower, pose, secondary-motion and cast-driver components, and caches the blade
 * bones; most other methods return early while no animator exists. Local animation changes go
 * through Play, which also clears any blade-attack pause and records whether a blade attack is
 * running. A small receiver forwards the clips' animation events, with the owning player, to
 * WingFlightRuntime.
 */
using System;
using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities.Nidhogg;
using WingsOfTheForgottenGods.Assets;
using WingsOfTheForgottenGods.Core;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Network;

namespace WingsOfTheForgottenGods.Visuals
{
    /// <summary>
    /// Holds one wing instance and the flight, flap and blade-attack state needed to choose and
    /// time its animations; Destroy returns every field to its starting value.
    /// </summary>
    internal sealed class WingVisualController
    {
        /// <summary>
        /// These strings are used as Animator state names and also as clip names: ClipLength and
        /// the flap-length lookup in Create match clips by the same text, so each state and its
        /// clip must share a name.
        /// </summary>
        private const string Folded = "Wing_Folded_Idle";
        private const string Unfold = "Wing_Unfold";
        private const string Fold = "Wing_Fold";
        private const string JumpFlap = "Wing_Jump_Flap";
        private const string Takeoff = "Wing_Takeoff";
        private const string ClimbLoop = "Wing_Climb_Loop";
        private const string ClimbExit = "Wing_Climb_Exit";
        private const string Glide = "Wing_Glide";
        private const string GlideToFlight = "Wing_Glide_To_Flight";
        private const string FlightToGlide = "Wing_Flight_To_Glide";
        private const string FlightLoop = "Wing_Flight_Loop";
        private const string FlightFlap = "Wing_Flight_Flap";
        private const string FlightLightFlap = "Wing_Flight_Light_Flap";
        private const string GroundAttackRight = "Wing_Ground_Attack_R";
        private const string GroundAttackLeft = "Wing_Ground_Attack_L";
        private const string GlideAttackRight = "Wing_Glide_Attack_R";
        private const string GlideAttackLeft = "Wing_Glide_Attack_L";
        internal const float BladeAttackDuration = 1.2833333f;
        internal const float BladeAttackReleaseDuration = 0.8f;
        /// <summary>
        /// A held blade attack can freeze only once the attack state's normalized time reaches this
        /// value; before that, SetBladeAttackHeld reports not paused.
        /// </summary>
        internal const float BladeAttackHoldNormalizedTime = 0.38157895f;
        /// <summary>
        /// Seconds into the FlightFlap state at which the Nidhogg cast pose starts, because
        /// CrossFadeInFixedTime reads its offset in seconds.
        /// </summary>
        private const float NidhoggCastStartTime = 0.81666666f;
        /// <summary>
        /// Together with the next two values, this shapes the piecewise time curve in
        /// NidhoggAnimationElapsed that remote peers use to place the cast animation.
        /// </summary>
        internal const float NidhoggAnimationHoldAt = 0.78f;
        internal const float NidhoggAnimationResumeAt = 1.3f;
        internal const float NidhoggAnimationPlaybackSpeed = 0.72f;

        private Player _owner;
        private GameObject _instance;
        private Animator _animator;
        private WingFollower _follower;
        private WingPlayerFlightPose _playerPose;
        private NidhoggCastAnimationDriver _nidhoggCastDriver;
        /// <summary>
        /// The last state passed to SetState; CompleteNidhoggCast and RefreshAnchor pick their loop
        /// clip from it.
        /// </summary>
        private WingFlightState _state;
        private bool _poweredTravel;
        private bool _waterLaunch;
        /// <summary>
        /// Time.time at which the current FlightFlap began, or -1 when no flap is being timed; it
        /// drives both the flap throttle and the return to a loop in RefreshAnchor.
        /// </summary>
        private float _flightFlapStartedAt = -1f;
        /// <summary>
        /// Falls back to 0.9 seconds until Create reads the real FlightFlap clip length.
        /// </summary>
        private float _flightFlapDuration = 0.9f;
        /// <summary>
        /// Each array has 14 slots, where slot 0 is bone number 101; slots stay null for bones the
        /// prefab lacks.
        /// </summary>
        private Transform[] _rightBladeLaunchBones;
        private Transform[] _leftBladeLaunchBones;
        private bool _bladeAttackActive;
        private bool _bladeAttackPaused;

        /// <summary>
        /// Destroy runs first, so calling Create again replaces the earlier wing instead of
        /// stacking a second one; the method returns false when the prefab or its Animator is
        /// missing.
        /// </summary>
        internal bool Create(Player owner, WingDefinition definition)
        {
            Destroy();
            GameObject prefab = WingAssetBundle.LoadPrefab(definition.VisualPrefab);
            if (prefab == null) return false;

            _owner = owner;
            // The wing is parented to the player's root transform; WingFollower then positions it
            // against the chest anchor.
            _instance = UnityEngine.Object.Instantiate(prefab, owner.transform);
            _instance.name = definition.VisualPrefab + "_runtime";
            // Every collider, including those on inactive children, is switched off so the wing
            // mesh cannot collide with the world or with its owner.
            foreach (Collider collider in _instance.GetComponentsInChildren<Collider>(true)) collider.enabled = false;

            _animator = _instance.GetComponentInChildren<Animator>(true);
            // Without an Animator, nothing in this class can play, so the half-built instance is
            // torn down again before returning false.
            if (_animator == null)
            {
                ModLog.Error("Wing prefab has no Animator: " + definition.VisualPrefab);
                Destroy();
                return false;
            }

            // The flap throttle uses the real clip length, floored at 0.1 seconds so that a very
            // short or empty clip cannot make the throttle vanish; 0.9 is used when no clip has
            // that name.
            AnimationClip flightFlap = _animator.runtimeAnimatorController.animationClips.FirstOrDefault(clip => clip.name == FlightFlap);
            _flightFlapDuration = flightFlap != null ? Mathf.Max(0.1f, flightFlap.length) : 0.9f;
            Animator bodyAnimator = ResolveBodyAnimator(owner);
            _playerPose = _instance.AddComponent<WingPlayerFlightPose>();
            _playerPose.Initialize(owner, bodyAnimator, _animator);
            _nidhoggCastDriver = _instance.AddComponent<NidhoggCastAnimationDriver>();
            _follower = _instance.AddComponent<WingFollower>();
            // The body animator is resolved once here and shared by the pose and follower, so both
            // follow the same humanoid rig.
            _follower.SetAnchor(owner, ResolveChest(owner, bodyAnimator), bodyAnimator);
            WingSecondaryMotion motion = _instance.AddComponent<WingSecondaryMotion>();
            motion.Initialize(owner.transform, owner.GetComponent<Rigidbody>(), _animator);
            // An existing receiver on the Animator's object is reused, so only one copy is ever
            // attached to receive the clip events.
            WingAnimationEventReceiver events = _animator.gameObject.GetComponent<WingAnimationEventReceiver>();
            if (events == null) events = _animator.gameObject.AddComponent<WingAnimationEventReceiver>();
            events.SetOwner(owner);
            CacheBladeLaunchBones();

            // Animator.Play is called directly, so unlike Play this initial folded pose is not
            // published to the network.
            _animator.Play(Folded, 0, 0f);
            return true;
        }

        /// <summary>
        /// Stores the new state, updates the pose, and publishes the flags before choosing an
        /// animation. The flags therefore go out even when there is no animator, and entering
        /// Grounded or Takeoff always forces powered travel off first.
        /// </summary>
        internal void SetState(WingFlightState previous, WingFlightState next, bool waterLaunch)
        {
            _state = next;
            _waterLaunch = waterLaunch;
            _playerPose?.SetState(next);
            if (next == WingFlightState.Grounded || next == WingFlightState.Takeoff)
            {
                _poweredTravel = false;
                _playerPose?.SetFlying(false);
            }

            WingNetworkState.PublishFlags(_owner, _state, _waterLaunch, _poweredTravel);

            // Any state other than Flight drops the flap timer; a powered Climb below sets it
            // again immediately.
            if (next != WingFlightState.Flight) _flightFlapStartedAt = -1f;
            if (_animator == null) return;
            switch (next)
            {
                case WingFlightState.Grounded:
                    // WingFlightRules decides whether to play the folding motion or to snap
                    // straight to the folded idle pose.
                    Play(WingFlightRules.ShouldPlayGroundFold(previous) ? Fold : Folded, 0.08f);
                    break;
                case WingFlightState.Takeoff:
                    // A water launch uses the Takeoff clip; any other launch uses the jump flap.
                    Play(waterLaunch ? Takeoff : JumpFlap, 0.04f);
                    break;
                case WingFlightState.Climb:
                    // A powered climb starts a flap, bypassing the throttle in RequestFlightFlap.
                    // An unpowered climb coming from Takeoff leaves the takeoff clip running
                    // instead of cutting to the loop.
                    if (_poweredTravel)
                    {
                        _flightFlapStartedAt = Time.time;
                        Play(FlightFlap, 0.08f);
                    }
                    else if (previous != WingFlightState.Takeoff) Play(ClimbLoop, 0.1f);
                    break;
                case WingFlightState.Glide:
                    // Which clip plays on entering Glide depends on the previous state: an unfold
                    // from the ground or from Airborne, a climb exit after a climb or takeoff, a
                    // flight-to-glide blend after Flight or Exhausted, otherwise the plain glide
                    // loop.
                    if (previous == WingFlightState.Grounded || previous == WingFlightState.Airborne) Play(Unfold, 0.22f);
                    else if (previous == WingFlightState.Climb || previous == WingFlightState.Takeoff) Play(ClimbExit, 0.18f);
                    else if (previous == WingFlightState.Flight || previous == WingFlightState.Exhausted) Play(FlightToGlide, 0.1f);
                    else Play(Glide, 0.1f);
                    break;
                case WingFlightState.Flight:
                    Play(previous == WingFlightState.Glide ? GlideToFlight : FlightLoop, 0.1f);
                    break;
                case WingFlightState.Exhausted:
                    // Exhausted looks like gliding: after Flight it plays the blend down,
                    // otherwise the glide loop.
                    Play(previous == WingFlightState.Flight ? FlightToGlide : Glide, 0.1f);
                    break;
                // Entering Airborne keeps whatever clip is already playing.
                case WingFlightState.Airborne:
                    break;
            }
        }

        /// <summary>
        /// The pose is told the flag on every call, but publishing and animation changes happen
        /// only when the value actually changes.
        /// </summary>
        internal void SetPoweredTravel(bool powered)
        {
            _playerPose?.SetFlying(powered);
            if (_poweredTravel == powered) return;
            _poweredTravel = powered;
            WingNetworkState.PublishFlags(_owner, _state, _waterLaunch, _poweredTravel);
            // During Takeoff the takeoff clip is left alone. Outside Climb a change in powered
            // travel alters no animation; only Climb switches between a throttled flap and the
            // climb loop.
            if (_animator == null || _state == WingFlightState.Takeoff) return;
            if (powered && _state == WingFlightState.Climb) RequestFlightFlap();
            else if (!powered && _state == WingFlightState.Climb) Play(ClimbLoop, 0.12f);
        }

        /// <summary>
        /// Unpowered movement shows a level pose: pitch and bank are zeroed before they reach the
        /// follower, the pose and the network.
        /// </summary>
        internal void SetFlightAttitude(float pitch, float bank, bool powered, float dt)
        {
            float visualPitch = powered ? pitch : 0f;
            float visualBank = powered ? bank : 0f;
            _follower?.SetFlightAttitude(visualPitch, visualBank, powered);
            _playerPose?.SetFlightAttitude(visualPitch, visualBank);
            WingNetworkState.PublishAttitude(_owner, visualPitch, visualBank);
        }

        internal void RequestFlightFlap()
        {
            if (_animator == null) return;
            // Throttle: with a 0.9-second flap started at t=10.0, a request at 10.5 is ignored and
            // one at 10.9 plays a new flap.
            if (_flightFlapStartedAt >= 0f && Time.time - _flightFlapStartedAt < _flightFlapDuration) return;

            // The command is published in addition to the animation that Play publishes, so peers
            // also get the discrete flap event.
            WingNetworkState.PublishCommand(_owner, WingNetworkState.VisualCommand.FlightFlap);
            _flightFlapStartedAt = Time.time;
            Play(FlightFlap, 0.08f);
        }

        internal void RequestLightFlightFlap()
        {
            // Only in Flight; light flaps have no throttle and leave the flap timer untouched, so
            // they never trigger the return to a loop in RefreshAnchor.
            if (_animator == null || _state != WingFlightState.Flight) return;
            WingNetworkState.PublishCommand(_owner, WingNetworkState.VisualCommand.LightFlightFlap);
            Play(FlightLightFlap, 0.16f);
        }

        internal void RequestBladeAttack(bool leftWing, bool airborne)
        {
            if (_animator == null) return;
            // Clearing the flap timer stops RefreshAnchor from cutting the attack short with a
            // loop clip once a pending flap's time runs out.
            _flightFlapStartedAt = -1f;
            string state = airborne
                ? (leftWing ? GlideAttackLeft : GlideAttackRight)
                : (leftWing ? GroundAttackLeft : GroundAttackRight);
            Play(state, 0.06f);
            // Play has already marked the attack active; the player pose starts its matching
            // attack at time zero.
            _playerPose?.StartTyrAttack(leftWing, airborne, 0f);
        }

        internal void RequestNidhoggCast(float duration, float impactDelay)
        {
            if (_animator == null) return;
            // Any frozen blade attack is released and marked inactive first, so the animator runs
            // at normal speed during the cast.
            SetBladeAttackPaused(false, true);
            _bladeAttackActive = false;
            _flightFlapStartedAt = -1f;
            WingNetworkState.PublishAnimationPaused(_owner, false);
            WingNetworkState.PublishAnimation(_owner, WingNetworkState.VisualAnimation.NidhoggCast);
            // The cast reuses the FlightFlap state but enters it partway through, by calling the
            // animator directly. Play would publish FlightFlap and start at zero, whereas
            // NidhoggCast is published above instead.
            _animator.CrossFadeInFixedTime(FlightFlap, 0.14f, 0, NidhoggCastStartTime);
            _nidhoggCastDriver?.Begin(_animator, duration, 0f);
            _playerPose?.StartNidhoggCast(duration, 0f);
            NidhoggVfx.StartCast(_instance, _owner != null ? _owner.transform : null, duration, impactDelay, 0f);
        }

        /// <summary>
        /// Stops the cast driver and cross-fades back to the loop that fits the current state.
        /// </summary>
        internal void CompleteNidhoggCast()
        {
            if (_animator == null) return;
            _nidhoggCastDriver?.StopNow();
            switch (_state)
            {
                case WingFlightState.Grounded:
                case WingFlightState.Airborne:
                    Play(Folded, 0.24f);
                    break;
                case WingFlightState.Glide:
                    Play(Glide, 0.24f);
                    break;
                case WingFlightState.Flight:
                    Play(FlightLoop, 0.22f);
                    break;
                case WingFlightState.Climb:
                    Play(ClimbLoop, 0.22f);
                    break;
                default:
                    // For the remaining states (Takeoff and Exhausted), SetState re-runs with the
                    // state as its own predecessor. Exhausted then plays Glide, and Takeoff
                    // replays its launch clip; the flags are also republished.
                    SetState(_state, _state, _waterLaunch);
                    break;
            }
        }

        /// <summary>
        /// Returns whether the attack is paused after the call, except on release, where it returns
        /// whether it was paused before. A hold freezes the animator only outside a transition,
        /// while a blade attack state plays, and after the hold threshold.
        /// </summary>
        internal bool SetBladeAttackHeld(bool held)
        {
            bool wasPaused = _bladeAttackPaused;
            if (_animator == null || !_bladeAttackActive) return wasPaused;
            if (!held)
            {
                SetBladeAttackPaused(false, true);
                return wasPaused;
            }
            if (_bladeAttackPaused) return true;
            if (_animator.IsInTransition(0)) return false;

            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
            if (!IsBladeAttackState(state)) return false;
            if (state.normalizedTime < BladeAttackHoldNormalizedTime) return false;
            SetBladeAttackPaused(true, true);
            return true;
        }

        internal void CompleteBladeAttack()
        {
            SetBladeAttackPaused(false, true);
            _bladeAttackActive = false;
        }

        /// <summary>
        /// Spreads count launch points evenly across the 14 bones. A single blade uses the middle
        /// bone (14/2 = 7); with count 3, index 1 gives RoundToInt(1*13/2 = 6.5), which Unity
        /// rounds to the even value 6, and index 2 gives 13.
        /// </summary>
        internal bool TryGetBladeLaunchPosition(bool leftWing, int index, int count, out Vector3 position)
        {
            position = Vector3.zero;
            Transform[] bones = leftWing ? _leftBladeLaunchBones : _rightBladeLaunchBones;
            if (bones == null || bones.Length == 0 || count <= 0 || index < 0 || index >= count) return false;

            int boneIndex = count == 1 ? bones.Length / 2 : Mathf.RoundToInt(index * (bones.Length - 1f) / (count - 1f));
            Transform bone = bones[Mathf.Clamp(boneIndex, 0, bones.Length - 1)];
            // A slot stays null when the prefab lacks that bone, so this case returns false
            // instead of a position.
            if (bone == null) return false;
            position = bone.position;
            return true;
        }

        internal float GetLiftFactor()
        {
            if (_animator == null) return 0f;
            // During a cross-fade the target state is read, so the lift follows the clip that is
            // taking over.
            AnimatorStateInfo state = _animator.IsInTransition(0)
                ? _animator.GetNextAnimatorStateInfo(0)
                : _animator.GetCurrentAnimatorStateInfo(0);
            // Only the fractional part is used, so a looping clip in its third cycle at 2.4 reads
            // as 0.4.
            float normalized = state.normalizedTime - Mathf.Floor(state.normalizedTime);

            if (state.IsName(JumpFlap) || state.IsName(Takeoff)) return Stroke(normalized, 0.225f, 0.6f);
            // Each clip has its own downstroke window. For FlightFlap at 0.38, InverseLerp gives
            // about 0.249 and the lift about 0.70; it peaks at 1 in the window's middle (about
            // 0.506).
            if (state.IsName(FlightFlap)) return Stroke(normalized, 0.25555557f, 0.75555557f);
            if (state.IsName(ClimbLoop)) return Stroke(normalized, 0.26666668f, 0.76666665f);
            return 0f;
        }

        internal bool TryGetClimbPhase(out float phase)
        {
            phase = 0f;
            if (_animator == null) return false;
            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
            // The climb phase is taken from the current state, or from the next state when a
            // cross-fade into ClimbLoop is under way.
            if (!state.IsName(ClimbLoop) && _animator.IsInTransition(0))
            {
                AnimatorStateInfo nextState = _animator.GetNextAnimatorStateInfo(0);
                if (nextState.IsName(ClimbLoop)) state = nextState;
            }
            if (!state.IsName(ClimbLoop)) return false;
            // Repeat wraps the looping clip's normalized time into the 0 to 1 range.
            phase = Mathf.Repeat(state.normalizedTime, 1f);
            return true;
        }

        /// <summary>
        /// Re-resolves the chest anchor whenever the follower has lost it, and ends a timed flap,
        /// because nothing else returns a powered flap to its loop.
        /// </summary>
        internal void RefreshAnchor()
        {
            if (_follower != null && _follower.Anchor == null)
            {
                Animator bodyAnimator = ResolveBodyAnimator(_owner);
                _follower.SetAnchor(_owner, ResolveChest(_owner, bodyAnimator), bodyAnimator);
            }

            // After a powered flap has run its full clip length, the timer is cleared and the loop
            // resumes: FlightLoop in Flight, otherwise ClimbLoop.
            if (_animator != null && _poweredTravel && _flightFlapStartedAt >= 0f && Time.time - _flightFlapStartedAt >= _flightFlapDuration)
            {
                _flightFlapStartedAt = -1f;
                Play(_state == WingFlightState.Flight ? FlightLoop : ClimbLoop, 0.1f);
            }
        }

        internal void Destroy()
        {
            // This runs while the animator reference still exists, so its speed is reset to 1 and
            // any pause is published as released.
            SetBladeAttackPaused(false, true);
            if (_instance != null) UnityEngine.Object.Destroy(_instance);
            _owner = null;
            _instance = null;
            _animator = null;
            _follower = null;
            _playerPose = null;
            _nidhoggCastDriver = null;
            _state = WingFlightState.Grounded;
            _poweredTravel = false;
            _waterLaunch = false;
            _flightFlapStartedAt = -1f;
            _flightFlapDuration = 0.9f;
            _rightBladeLaunchBones = null;
            _leftBladeLaunchBones = null;
            _bladeAttackActive = false;
            _bladeAttackPaused = false;
        }

        /// <summary>
        /// Publishes the unpaused flag and the animation, then cross-fades from the state's start
        /// over blend seconds of fixed time.
        /// </summary>
        private void Play(string state, float blend)
        {
            SetBladeAttackPaused(false, true);
            WingNetworkState.PublishAnimationPaused(_owner, false);
            // Every local animation change re-derives this flag, so leaving an attack state clears
            // it.
            _bladeAttackActive = IsBladeAttackState(state);
            WingNetworkState.PublishAnimation(_owner, NetworkAnimationForState(state));
            _animator.CrossFadeInFixedTime(state, blend, 0, 0f);
        }

        /// <summary>
        /// Replays a peer's published animation at elapsed seconds after it began. Pause changes
        /// here are not published, so a received animation is never sent back out.
        /// </summary>
        internal void ApplyNetworkAnimation(WingNetworkState.VisualAnimation animation, float elapsed)
        {
            if (_animator == null) return;
            string state = StateForNetworkAnimation(animation);
            if (string.IsNullOrEmpty(state)) return;

            SetBladeAttackPaused(false, false);
            _bladeAttackActive = IsBladeAttackState(state);
            float length = ClipLength(state);
            // Looping states wrap the elapsed time, so a 2-second glide loop at 5 seconds elapsed
            // starts at 1. Other states clamp to just before the clip's end, so a 1.2-second clip
            // reached after 3 seconds holds near its last frame.
            float timeOffset = IsLoopingState(state)
                ? length > 0.001f ? Mathf.Repeat(elapsed, length) : 0f
                : Mathf.Clamp(elapsed, 0f, Mathf.Max(0f, length - 0.001f));
            if (animation == WingNetworkState.VisualAnimation.NidhoggCast)
            {
                // The cast offset starts at the FlightFlap cast point and advances along the
                // slowed, held timeline from NidhoggAnimationElapsed.
                timeOffset = Mathf.Clamp(NidhoggCastStartTime + NidhoggAnimationElapsed(elapsed), 0f, Mathf.Max(0f, length - 0.001f));
            }
            _animator.CrossFadeInFixedTime(state, 0.05f, 0, timeOffset);
            if (_bladeAttackActive)
            {
                bool leftWing = animation == WingNetworkState.VisualAnimation.GroundAttackLeft || animation == WingNetworkState.VisualAnimation.GlideAttackLeft;
                bool airborne = animation == WingNetworkState.VisualAnimation.GlideAttackRight || animation == WingNetworkState.VisualAnimation.GlideAttackLeft;
                _playerPose?.StartTyrAttack(leftWing, airborne, timeOffset);
            }
            else _playerPose?.CancelTyrAttack();
            if (animation == WingNetworkState.VisualAnimation.NidhoggCast)
            {
                // Remote peers get no duration or impact delay over the network, so the values the
                // local cast passes are used here.
                _nidhoggCastDriver?.Begin(_animator, NidhoggTentacles.CastDuration, elapsed);
                _playerPose?.StartNidhoggCast(NidhoggTentacles.CastDuration, elapsed);
                NidhoggVfx.StartCast(_instance, _owner != null ? _owner.transform : null, NidhoggTentacles.CastDuration, NidhoggTentacles.ImpactDelay, elapsed);
            }
            else if (state == FlightFlap) _flightFlapStartedAt = Time.time - Mathf.Min(elapsed, _flightFlapDuration);
        }

        /// <summary>
        /// Maps real elapsed time to animation time: it plays at 0.72 speed, freezes between 0.78
        /// and 1.3 seconds, then continues. For example, 0.5 gives 0.36, 1.0 gives 0.5616, and 1.5
        /// gives (0.78 + 0.2) * 0.72 = 0.7056.
        /// </summary>
        private static float NidhoggAnimationElapsed(float elapsed)
        {
            if (elapsed <= NidhoggAnimationHoldAt) return elapsed * NidhoggAnimationPlaybackSpeed;
            if (elapsed < NidhoggAnimationResumeAt) return NidhoggAnimationHoldAt * NidhoggAnimationPlaybackSpeed;
            return (NidhoggAnimationHoldAt + elapsed - NidhoggAnimationResumeAt) * NidhoggAnimationPlaybackSpeed;
        }

        internal void ApplyNetworkAnimationPaused(bool paused)
        {
            // A received pause is applied only while a blade attack is playing, and is not
            // republished.
            if (_animator == null || !_bladeAttackActive) return;
            SetBladeAttackPaused(paused, false);
        }

        private void SetBladeAttackPaused(bool paused, bool publish)
        {
            // The speed is written on every call, even when the flag is unchanged; this speed
            // applies to the whole wing animator, not just the attack.
            if (_animator != null) _animator.speed = paused ? 0f : 1f;
            if (_bladeAttackPaused == paused) return;
            _bladeAttackPaused = paused;
            // A network message goes out only on a real change, and only when the caller asks for
            // one.
            if (publish) WingNetworkState.PublishAnimationPaused(_owner, paused);
        }

        /// <summary>
        /// Compares a state name string; the overload below checks a live AnimatorStateInfo against
        /// the same four attack states.
        /// </summary>
        private static bool IsBladeAttackState(string state)
        {
            return state == GroundAttackRight || state == GroundAttackLeft ||
                state == GlideAttackRight || state == GlideAttackLeft;
        }

        private static bool IsBladeAttackState(AnimatorStateInfo state)
        {
            return state.IsName(GroundAttackRight) || state.IsName(GroundAttackLeft) ||
                state.IsName(GlideAttackRight) || state.IsName(GlideAttackLeft);
        }

        /// <summary>
        /// Returns the length of the first clip whose name equals the state name, or 0 when none
        /// matches. With 0, a looping offset becomes 0 and a non-looping offset clamps to 0.
        /// </summary>
        private float ClipLength(string state)
        {
            if (_animator?.runtimeAnimatorController == null) return 0f;
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
            {
                if (clip != null && clip.name == state) return clip.length;
            }
            return 0f;
        }

        /// <summary>
        /// Only these four states wrap the elapsed time in ApplyNetworkAnimation; all others clamp
        /// to their clip length.
        /// </summary>
        private static bool IsLoopingState(string state)
        {
            return state == Folded || state == Glide || state == FlightLoop || state == ClimbLoop;
        }

        /// <summary>
        /// Names outside the table map to None; NidhoggCast never comes from here because
        /// RequestNidhoggCast publishes it directly.
        /// </summary>
        private static WingNetworkState.VisualAnimation NetworkAnimationForState(string state)
        {
            if (state == Folded) return WingNetworkState.VisualAnimation.Folded;
            if (state == Unfold) return WingNetworkState.VisualAnimation.Unfold;
            if (state == Fold) return WingNetworkState.VisualAnimation.Fold;
            if (state == JumpFlap) return WingNetworkState.VisualAnimation.JumpFlap;
            if (state == Takeoff) return WingNetworkState.VisualAnimation.Takeoff;
            if (state == ClimbLoop) return WingNetworkState.VisualAnimation.ClimbLoop;
            if (state == ClimbExit) return WingNetworkState.VisualAnimation.ClimbExit;
            if (state == Glide) return WingNetworkState.VisualAnimation.Glide;
            if (state == GlideToFlight) return WingNetworkState.VisualAnimation.GlideToFlight;
            if (state == FlightToGlide) return WingNetworkState.VisualAnimation.FlightToGlide;
            if (state == FlightLoop) return WingNetworkState.VisualAnimation.FlightLoop;
            if (state == FlightFlap) return WingNetworkState.VisualAnimation.FlightFlap;
            if (state == FlightLightFlap) return WingNetworkState.VisualAnimation.FlightLightFlap;
            if (state == GroundAttackRight) return WingNetworkState.VisualAnimation.GroundAttackRight;
            if (state == GroundAttackLeft) return WingNetworkState.VisualAnimation.GroundAttackLeft;
            if (state == GlideAttackRight) return WingNetworkState.VisualAnimation.GlideAttackRight;
            if (state == GlideAttackLeft) return WingNetworkState.VisualAnimation.GlideAttackLeft;
            return WingNetworkState.VisualAnimation.None;
        }

        private static string StateForNetworkAnimation(WingNetworkState.VisualAnimation animation)
        {
            switch (animation)
            {
                case WingNetworkState.VisualAnimation.Folded: return Folded;
                case WingNetworkState.VisualAnimation.Unfold: return Unfold;
                case WingNetworkState.VisualAnimation.Fold: return Fold;
                case WingNetworkState.VisualAnimation.JumpFlap: return JumpFlap;
                case WingNetworkState.VisualAnimation.Takeoff: return Takeoff;
                case WingNetworkState.VisualAnimation.ClimbLoop: return ClimbLoop;
                case WingNetworkState.VisualAnimation.ClimbExit: return ClimbExit;
                case WingNetworkState.VisualAnimation.Glide: return Glide;
                case WingNetworkState.VisualAnimation.GlideToFlight: return GlideToFlight;
                case WingNetworkState.VisualAnimation.FlightToGlide: return FlightToGlide;
                case WingNetworkState.VisualAnimation.FlightLoop: return FlightLoop;
                case WingNetworkState.VisualAnimation.FlightFlap: return FlightFlap;
                case WingNetworkState.VisualAnimation.FlightLightFlap: return FlightLightFlap;
                case WingNetworkState.VisualAnimation.GroundAttackRight: return GroundAttackRight;
                case WingNetworkState.VisualAnimation.GroundAttackLeft: return GroundAttackLeft;
                case WingNetworkState.VisualAnimation.GlideAttackRight: return GlideAttackRight;
                case WingNetworkState.VisualAnimation.GlideAttackLeft: return GlideAttackLeft;
                // The cast has no state of its own and plays inside FlightFlap; None and unknown
                // values give null, which the caller skips.
                case WingNetworkState.VisualAnimation.NidhoggCast: return FlightFlap;
                default: return null;
            }
        }

        /// <summary>
        /// Scans every transform, including inactive ones, for bones numbered 101 to 114 on each
        /// side, and stores each in the slot given by its number minus 101.
        /// </summary>
        private void CacheBladeLaunchBones()
        {
            _rightBladeLaunchBones = new Transform[14];
            _leftBladeLaunchBones = new Transform[14];
            Transform[] transforms = _instance.GetComponentsInChildren<Transform>(true);
            for (int number = 101; number < 115; number++)
            {
                int index = number - 101;
                string rightName = "bone_right." + number.ToString("000");
                string leftName = "bone_left." + number.ToString("000");
                for (int transformIndex = 0; transformIndex < transforms.Length; transformIndex++)
                {
                    Transform transform = transforms[transformIndex];
                    if (transform.name == rightName) _rightBladeLaunchBones[index] = transform;
                    else if (transform.name == leftName) _leftBladeLaunchBones[index] = transform;
                }
            }
        }

        /// <summary>
        /// Returns 0 outside the window and a half sine inside it, rising from 0 at start to 1 at
        /// the midpoint and back to 0 at end.
        /// </summary>
        private static float Stroke(float time, float start, float end)
        {
            if (time <= start || time >= end) return 0f;
            return Mathf.Sin(Mathf.InverseLerp(start, end, time) * Mathf.PI);
        }

        /// <summary>
        /// Returns the first humanoid Animator under the player's visual, or under the player
        /// itself when there is no visual, or null when no humanoid rig is found.
        /// </summary>
        private static Animator ResolveBodyAnimator(Player player)
        {
            GameObject visual = player?.GetVisual();
            Animator[] animators = visual != null ? visual.GetComponentsInChildren<Animator>(true) : player.GetComponentsInChildren<Animator>(true);
            for (int i = 0; i < animators.Length; i++) if (animators[i] != null && animators[i].isHuman) return animators[i];
            return null;
        }

        /// <summary>
        /// Tries the humanoid UpperChest, Chest and Spine bones in turn. Failing those, it searches
        /// transform names in the listed order, ignoring case and any prefix up to the last colon,
        /// so "Rig:Spine2" matches Spine2. The player's own transform is the last fallback.
        /// </summary>
        private static Transform ResolveChest(Player player, Animator bodyAnimator = null)
        {
            bodyAnimator = bodyAnimator ?? ResolveBodyAnimator(player);
            if (bodyAnimator != null)
            {
                Transform upper = bodyAnimator.GetBoneTransform(HumanBodyBones.UpperChest);
                if (upper == null) upper = bodyAnimator.GetBoneTransform(HumanBodyBones.Chest);
                if (upper == null) upper = bodyAnimator.GetBoneTransform(HumanBodyBones.Spine);
                if (upper != null) return upper;
            }

            GameObject visual = player?.GetVisual();
            Transform[] transforms = visual != null ? visual.GetComponentsInChildren<Transform>(true) : player.GetComponentsInChildren<Transform>(true);
            string[] names = { "UpperChest", "Chest", "Spine2", "Spine1", "Spine" };
            for (int n = 0; n < names.Length; n++)
            {
                for (int i = 0; i < transforms.Length; i++)
                {
                    string candidate = transforms[i].name;
                    int colon = candidate.LastIndexOf(':');
                    if (colon >= 0) candidate = candidate.Substring(colon + 1);
                    if (candidate.Equals(names[n], StringComparison.OrdinalIgnoreCase)) return transforms[i];
                }
            }
            return player.transform;
        }
    }

    /// <summary>
    /// Sits on the wing Animator's GameObject, which is where Unity delivers animation events by
    /// method name, and forwards them with the owner that Create assigns.
    /// </summary>
    internal sealed class WingAnimationEventReceiver : MonoBehaviour
    {
        private Player _owner;

        internal void SetOwner(Player owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The event's string and int parameters are passed on unchanged to the flight runtime as
        /// an impulse.
        /// </summary>
        public void HW_WingImpulse(AnimationEvent animationEvent)
        {
            if (animationEvent == null) return;
            WingFlightRuntime.OnAnimationImpulse(_owner, animationEvent.stringParameter, animationEvent.intParameter);
        }
        /// <summary>
        /// The event's string parameter is passed on to the flight runtime as a blade release.
        /// </summary>
        public void HW_TyrBladeRelease(AnimationEvent animationEvent)
        {
            if (animationEvent == null) return;
            WingFlightRuntime.OnBladeRelease(_owner, animationEvent.stringParameter);
        }
    }
}
