/*
 * Replicates a local player's wing state, attitude, equipped wing and visual cues through the
 * player's ZDO so other clients can show them, and reads those values back for any player or
 * ragdoll. Publishing methods write only when the caller owns the player's network view, and each
 * first calls PreparePublisher, which resets the shared static change caches whenever a different
 * player publishes. Flags, attitude, equipment and pause state are written only when the packed
 * value differs from the last one sent. Commands and animations are one-shot events: each write
 * carries a rolling 24-bit sequence so readers can spot a repeat of the same event.
 */
using UnityEngine;
using WingsOfTheForgottenGods.Flight;

namespace WingsOfTheForgottenGods.Network
{
    /// <summary>
    /// Publishes compact wing state through Valheim's normal ZDO replication.
    /// </summary>
    internal static class WingNetworkState
    {
        /// <summary>
        /// Keys are stable hashes of fixed strings, so every client derives the same integer key
        /// without exchanging it.
        /// </summary>
        private static readonly int FlagsKey =
            "welreno.wingsoftheforgottengods.visual.flags".GetStableHashCode();
        private static readonly int AttitudeKey =
            "welreno.wingsoftheforgottengods.visual.attitude".GetStableHashCode();
        private static readonly int CommandKey =
            "welreno.wingsoftheforgottengods.visual.command".GetStableHashCode();
        private static readonly int EquippedWingKey =
            "welreno.wingsoftheforgottengods.equipment.wing".GetStableHashCode();
        private static readonly int AnimationKey =
            "welreno.wingsoftheforgottengods.visual.animation".GetStableHashCode();
        private static readonly int AnimationStartedKey =
            "welreno.wingsoftheforgottengods.visual.animation.started".GetStableHashCode();
        private static readonly int AnimationPausedKey =
            "welreno.wingsoftheforgottengods.visual.animation.paused".GetStableHashCode();
        /// <summary>
        /// Flags layout: the low 8 bits hold the flight state id, bit 8 marks a water launch and
        /// bit 9 marks powered flight.
        /// </summary>
        private const int WaterLaunchBit = 1 << 8;
        private const int PoweredBit = 1 << 9;
        /// <summary>
        /// Command and animation values put the id in the top byte (shift 24) and the event
        /// sequence in the low 24 bits (SequenceMask).
        /// </summary>
        private const int CommandShift = 24;
        private const int SequenceMask = 0x00FFFFFF;

        /// <summary>
        /// These caches describe what was last written for _publishedOwner; int.MinValue means
        /// unknown, so the first publish after a reset always writes.
        /// </summary>
        private static Player _publishedOwner;
        private static int _publishedFlags = int.MinValue;
        private static int _publishedAttitude = int.MinValue;
        private static int _publishedEquipmentHash = int.MinValue;
        private static int _publishedAnimationPaused = int.MinValue;
        /// <summary>
        /// Last sequence used for commands and animations; PreparePublisher seeds them from the ZDO
        /// so new events continue from the stored values.
        /// </summary>
        private static int _sequence;
        private static int _animationSequence;

        internal static void PublishFlags(
            Player player,
            WingFlightState state,
            bool waterLaunch,
            bool powered)
        {
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);

            // State is masked to one byte before the bits are added; e.g. state 3 with waterLaunch
            // true and powered false packs to 3 | 256 = 259.
            int value = ((int)state & 0xFF)
                | (waterLaunch ? WaterLaunchBit : 0)
                | (powered ? PoweredBit : 0);
            if (value == _publishedFlags)
                return;

            zdo.Set(FlagsKey, value);
            _publishedFlags = value;
        }

        internal static void PublishEquipment(
            Player player,
            WingsOfTheForgottenGods.Items.WingDefinition definition)
        {
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);

            // A null definition publishes 0, which stands for no wing.
            int hash = definition == null
                ? 0
                : definition.ItemPrefab.GetStableHashCode();
            if (hash == _publishedEquipmentHash)
                return;

            zdo.Set(EquippedWingKey, hash);
            _publishedEquipmentHash = hash;
        }

        internal static bool HasEquipped(
            Player player,
            WingsOfTheForgottenGods.Items.WingDefinition definition)
        {
            if (player == null || definition == null)
                return false;
            // The local registry wins when it reports a wing; otherwise the hash replicated in the
            // ZDO is compared, which is what remote players rely on.
            if (WingsOfTheForgottenGods.Items.WingItemRegistry.IsEquipped(
                    player,
                    out WingsOfTheForgottenGods.Items.WingDefinition localEquipped))
            {
                return localEquipped == definition;
            }
            ZNetView view = player.GetComponent<ZNetView>();
            ZDO zdo = view != null ? view.GetZDO() : null;
            return zdo != null
                && zdo.GetInt(
                       EquippedWingKey,
                       0
                   ) == definition.ItemPrefab.GetStableHashCode();
        }

        internal static void PublishAttitude(Player player, float pitch, float bank)
        {
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);

            int value = PackAttitude(pitch, bank);
            if (value == _publishedAttitude)
                return;

            zdo.Set(AttitudeKey, value);
            _publishedAttitude = value;
        }

        internal static void PublishCommand(Player player, VisualCommand command)
        {
            // None is never sent; only real commands start a new event.
            if (command == VisualCommand.None)
                return;
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);

            // The sequence wraps within 24 bits and skips 0, so 0xFFFFFF is followed by 1; sending
            // the same command twice still yields two different values that readers see as a
            // change.
            _sequence = (_sequence + 1) & SequenceMask;
            if (_sequence == 0)
                _sequence = 1;
            // E.g. FlightFlap (1) with sequence 5 writes 0x01000005.
            zdo.Set(CommandKey, ((int)command << CommandShift) | _sequence);
        }

        internal static void PublishAnimation(
            Player player,
            VisualAnimation animation)
        {
            // None is never sent, and the animation sequence advances exactly as the command
            // sequence does.
            if (animation == VisualAnimation.None)
                return;
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);

            _animationSequence = (_animationSequence + 1) & SequenceMask;
            if (_animationSequence == 0)
                _animationSequence = 1;

            // Publish the start time before raising the sequence so remote animators
            // can phase-align when they observe the new action.
            zdo.Set(
                AnimationStartedKey,
                (long)(NetworkTimeSeconds() * 1000.0));
            // The id and sequence share one int so a single key change signals both which
            // animation starts and that it is new.
            zdo.Set(
                AnimationKey,
                ((int)animation << CommandShift) | _animationSequence);
        }

        internal static void PublishAnimationPaused(Player player, bool paused)
        {
            if (!TryGetOwnedZdo(player, out ZDO zdo))
                return;
            PreparePublisher(player, zdo);
            int value = paused ? 1 : 0;
            // Pause state uses the same change cache as flags, so repeated calls with the same
            // value write nothing.
            if (_publishedAnimationPaused == value)
                return;
            zdo.Set(AnimationPausedKey, value);
            _publishedAnimationPaused =
                value;
        }

        internal static bool TryRead(Player player, out Snapshot snapshot)
        {
            // The snapshot stays default whenever false is returned; absent keys read as 0, so an
            // unpublished player reads as state 0, level attitude and no events.
            snapshot = default;
            ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
            ZDO zdo = view != null ? view.GetZDO() : null;
            if (zdo == null)
                return false;

            int flags = zdo.GetInt(FlagsKey, 0);
            int stateId = flags & 0xFF;
            // Ids outside 0 to 6 fall back to 0 instead of being cast to an unexpected state.
            if (stateId < 0 || stateId > 6)
                stateId = 0;
            UnpackAttitude(
                zdo.GetInt(AttitudeKey, 0),
                out float pitch,
                out float bank);

            snapshot = new Snapshot(
                (WingFlightState)stateId,
                (flags & WaterLaunchBit) != 0,
                (flags & PoweredBit) != 0,
                pitch,
                bank,
                zdo.GetInt(CommandKey, 0),
                zdo.GetInt(AnimationKey, 0),
                zdo.GetLong(AnimationStartedKey, 0L),
                zdo.GetInt(AnimationPausedKey, 0) != 0);
            return true;
        }

        internal static bool TryGetEquipped(
            Player player,
            out WingsOfTheForgottenGods.Items.WingDefinition definition)
        {
            definition = null;
            if (player == null)
                return false;
            // A locally known wing is returned directly; otherwise the replicated hash is looked
            // up in the catalog, and an unknown hash yields false.
            if (WingsOfTheForgottenGods.Items.WingItemRegistry.IsEquipped(player, out definition))
                return true;

            ZNetView view = player.GetComponent<ZNetView>();
            ZDO zdo = view != null ? view.GetZDO() : null;
            if (zdo == null)
                return false;
            definition = WingsOfTheForgottenGods.Items.WingCatalog.FindByItemHash(
                zdo.GetInt(EquippedWingKey, 0));
            return definition != null;
        }

        internal static void PublishRagdollEquipment(
            Ragdoll ragdoll,
            WingsOfTheForgottenGods.Items.WingDefinition definition)
        {
            // Only the ragdoll's owner writes; unlike the player methods there is no change cache,
            // so each call writes and the shared statics are untouched.
            ZNetView view = ragdoll != null ? ragdoll.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid() || !view.IsOwner())
                return;
            ZDO zdo = view.GetZDO();
            if (zdo != null)
                zdo.Set(
                    EquippedWingKey,
                    definition != null ? definition.ItemPrefab.GetStableHashCode() : 0);
        }

        /// <summary>
        /// Reads the hash written by PublishRagdollEquipment; a missing view or ZDO, or an unknown
        /// hash, returns false with a null definition.
        /// </summary>
        internal static bool TryReadRagdollEquipment(
            Ragdoll ragdoll,
            out WingsOfTheForgottenGods.Items.WingDefinition definition)
        {
            definition = null;
            ZNetView view = ragdoll != null ? ragdoll.GetComponent<ZNetView>() : null;
            ZDO zdo = view != null ? view.GetZDO() : null;
            if (zdo == null)
                return false;
            definition = WingsOfTheForgottenGods.Items.WingCatalog.FindByItemHash(
                zdo.GetInt(EquippedWingKey, 0));
            return definition != null;
        }

        internal static float AnimationElapsedSeconds(long startedMilliseconds)
        {
            // A start of 0 or less means no start time was published.
            if (startedMilliseconds <= 0)
                return 0f;
            // Start milliseconds are converted back to seconds and subtracted from network time,
            // clamped at 0; e.g. now 125.5 s and start 124000 ms give 1.5 s.
            return Mathf.Max(
                0f,
                (float)(NetworkTimeSeconds() - startedMilliseconds / 1000.0));
        }

        /// <summary>
        /// Writing requires a valid view owned by this client, so non-owners never change another
        /// player's replicated state.
        /// </summary>
        private static bool TryGetOwnedZdo(Player player, out ZDO zdo)
        {
            zdo = null;
            ZNetView view = player != null ? player.GetComponent<ZNetView>() : null;
            if (view == null || !view.IsValid() || !view.IsOwner())
                return false;
            zdo = view.GetZDO();
            return zdo != null;
        }

        /// <summary>
        /// The static caches are shared by every caller but track one player; a different player
        /// clears them so stale values from the previous owner cannot suppress a needed write.
        /// </summary>
        private static void PreparePublisher(Player player, ZDO zdo)
        {
            if (_publishedOwner == player)
                return;

            _publishedOwner = player;
            _publishedFlags = int.MinValue;
            _publishedAttitude = int.MinValue;
            _publishedEquipmentHash = int.MinValue;
            _publishedAnimationPaused = int.MinValue;
            // Masking keeps only the sequence bits of what the ZDO already holds, so the next
            // event differs from the stored value.
            _sequence = zdo.GetInt(CommandKey, 0) & SequenceMask;
            _animationSequence = zdo.GetInt(AnimationKey, 0) & SequenceMask;
        }

        internal static double NetworkTimeSeconds()
        {
            // Server-synchronised network time is used when ZNet exists, so start times compare
            // across clients; otherwise local Time.time is used.
            return ZNet.instance != null
                ? ZNet.instance.GetTimeSeconds()
                : Time.time;
        }

        private static int PackAttitude(float pitch, float bank)
        {
            // Angles are clamped to ±180 and stored in tenths of a degree, so ±1800 fits in a
            // short.
            short packedPitch = (short)Mathf.RoundToInt(Mathf.Clamp(pitch, -180f, 180f) * 10f);
            short packedBank = (short)Mathf.RoundToInt(Mathf.Clamp(bank, -180f, 180f) * 10f);
            // The ushort casts stop sign extension from overwriting the bank half; e.g. pitch
            // -12.34 becomes -123 (0xFF85) and bank 45 becomes 450 (0x01C2), packing to
            // 0x01C2FF85.
            return (ushort)packedPitch | (((ushort)packedBank) << 16);
        }

        private static void UnpackAttitude(int packed, out float pitch, out float bank)
        {
            // Casting each 16-bit half back to short restores the sign; 0x01C2FF85 unpacks to
            // pitch -12.3 and bank 45.0.
            pitch = (short)(packed & 0xFFFF) / 10f;
            bank = (short)((packed >> 16) & 0xFFFF) / 10f;
        }

        /// <summary>
        /// Raw command and animation values are kept so readers can compare sequences to detect new
        /// events, while Command and Animation expose only the id byte.
        /// </summary>
        internal readonly struct Snapshot
        {
            internal readonly WingFlightState State;
            internal readonly bool WaterLaunch;
            internal readonly bool Powered;
            internal readonly float Pitch;
            internal readonly float Bank;
            internal readonly int CommandValue;
            internal readonly int AnimationValue;
            internal readonly long AnimationStarted;
            internal readonly bool AnimationPaused;

            internal Snapshot(
                WingFlightState state,
                bool waterLaunch,
                bool powered,
                float pitch,
                float bank,
                int commandValue,
                int animationValue,
                long animationStarted,
                bool animationPaused)
            {
                State = state;
                WaterLaunch = waterLaunch;
                Powered = powered;
                Pitch = pitch;
                Bank = bank;
                CommandValue = commandValue;
                AnimationValue = animationValue;
                AnimationStarted = animationStarted;
                AnimationPaused = animationPaused;
            }

            /// <summary>
            /// Masking after the shift keeps only the id byte even if the top bit made the stored
            /// int negative.
            /// </summary>
            internal VisualCommand Command =>
                (VisualCommand)((CommandValue >> CommandShift) & 0xFF);

            internal VisualAnimation Animation =>
                (VisualAnimation)((AnimationValue >> CommandShift) & 0xFF);
        }

        /// <summary>
        /// Ids travel in the top byte of the packed value, so they must stay within 0 to 255; 0
        /// means no animation and is never published.
        /// </summary>
        internal enum VisualAnimation
        {
            None = 0,
            Folded = 1,
            Unfold = 2,
            Fold = 3,
            JumpFlap = 4,
            Takeoff = 5,
            ClimbLoop = 6,
            ClimbExit = 7,
            Glide = 8,
            GlideToFlight = 9,
            FlightToGlide = 10,
            FlightLoop = 11,
            FlightFlap = 12,
            FlightLightFlap = 13,
            GroundAttackRight = 14,
            GroundAttackLeft = 15,
            GlideAttackRight = 16,
            GlideAttackLeft = 17,
            NidhoggCast = 18
        }

        internal enum VisualCommand
        {
            None = 0,
            FlightFlap = 1,
            LightFlightFlap = 2
        }
    }
}
