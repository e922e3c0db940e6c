using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Network;
using WingsOfTheForgottenGods.Visuals;
using Xunit;
using Anim = WingsOfTheForgottenGods.Network.WingNetworkState.VisualAnimation;
using Command = WingsOfTheForgottenGods.Network.WingNetworkState.VisualCommand;

namespace WingsOfTheForgottenGods.Tests
{
    [Collection("Host")]
    public sealed class NetworkTests
    {
        private readonly HostFixture _host;
        public NetworkTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        private static int Key(string name) => ("welreno.wingsoftheforgottengods." + name).GetStableHashCode();

        private static Animator Wings(GameObject body) =>
            body.GetComponentsInChildren<Animator>(true).Single(animator => animator.name != "Visual");

        private static (string clip, float phase) Playing(Animator animator)
        {
            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            AnimationClip clip = animator.runtimeAnimatorController.animationClips.First(candidate => info.IsName(candidate.name));
            return (clip.name, Mathf.Repeat(info.normalizedTime, 1f));
        }

        [Fact]
        public void RemoteCopyShowsTheOwnersWingsInStepAndDropsThemOnUnequip()
        {
            // The copy joins late: the folded idle has run for 1.5 s and must land at the same phase.
            _host.Run("wfg.wings equip hraesvelgr", "hold 1.5", "remote", "hold 0.1");
            Player remote = Character.GetAllCharacters().OfType<Player>().Single(player => player != _host.Host.Player);
            Animator local = Wings(_host.Host.Player.gameObject), copy = Wings(remote.gameObject);
            Assert.Equal("Wing_Folded_Idle", Playing(copy).clip);
            // Within a frame: the local wings were built mid-frame and their animator missed that frame's step.
            Assert.Equal(Playing(local).phase, Playing(copy).phase, 0.025);
            // On the owner's own copy the display turned itself off.
            Assert.False(_host.Host.Player.GetComponent<WingEquipmentDisplay>().enabled);

            string output = _host.Run("hold 1 Jump", "stats");
            Assert.Contains("remote wings hraesvelgr_wings_visual_runtime playing Wing_Jump_Flap", output);
            Assert.Equal(Playing(local).clip, Playing(copy).clip);
            Assert.Equal(Playing(local).phase, Playing(copy).phase, 2);
            // Powered flight: each flap the owner plays is played once by the copy, at the same point.
            _host.Run("hold 0.5 Jump Run");
            Assert.Equal(("Wing_Flight_Flap", "Wing_Flight_Flap"), (Playing(local).clip, Playing(copy).clip));
            Assert.Equal(Playing(local).phase, Playing(copy).phase, 2);

            output = _host.Run("equip HraesvelgrWings_Item", "hold 0.1", "stats");
            Assert.Contains("remote wings none", output);
            Assert.Null(remote.GetComponent<WingEquipmentDisplay>());
        }

        [Fact]
        public void CorpseOfAWearerShowsFoldedWingsOnItsChestAndOthersNone()
        {
            _host.Run("wfg.wings equip hraesvelgr", "die", "hold 1");
            Ragdoll corpse = Object.FindObjectOfType<Ragdoll>();
            Assert.True(WingNetworkState.TryReadRagdollEquipment(corpse, out WingDefinition definition));
            Assert.Equal("HraesvelgrWings_Item", definition.ItemPrefab);
            Assert.Contains("ragdoll wings hraesvelgr_wings_visual_ragdoll playing Wing_Folded_Idle", _host.Run("stats"));
            Transform wings = Wings(corpse.gameObject).transform;
            Transform chest = corpse.GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.UpperChest);
            // The follower keeps the wings at the configured offset from the chest as it moves.
            Vector3 offset = wings.position - chest.position;
            chest.position += new Vector3(1f, -0.5f, 2f);
            _host.Run("hold 0.02");
            Assert.Equal(0f, Vector3.Distance(offset, wings.position - chest.position), 3);

            // Died without wings: the corpse's display waits 3 s for a hash, then gives up.
            _host.Host.NewPlayer();
            _host.Run("die", "hold 1");
            corpse = Object.FindObjectOfType<Ragdoll>();
            Assert.NotNull(corpse.GetComponent<RagdollWingNetworkDisplay>());
            Assert.Contains("ragdoll wings none", _host.Run("hold 2.5", "stats"));
            Assert.Null(corpse.GetComponent<RagdollWingNetworkDisplay>());
        }

        [Fact]
        public void FeatherTipsBendTheAnimatorsFreshPoseAndNeverPileUp()
        {
            GameObject wings = new GameObject("wings");
            Transform tip = new GameObject("bone_left_tip").transform;
            tip.SetParent(wings.transform, false);
            // A fast fall: the airflow pitches the tip by about the whole feather softness.
            Rigidbody body = wings.AddComponent<Rigidbody>();
            body.linearVelocity = new Vector3(0f, -100f, 0f);
            wings.AddComponent<WingSecondaryMotion>().Initialize(wings.transform, body, null);
            // Left alone, the tip carries one bend, not one a frame.
            _host.Run("hold 1");
            float bend = Quaternion.Angle(Quaternion.identity, tip.localRotation);
            Assert.InRange(bend, 3f, 6f);
            // A clip that writes the tip each frame gets the whole bend on its fresh pose.
            tip.localRotation = Quaternion.identity;
            _host.Run("hold 0.02");
            Assert.InRange(Quaternion.Angle(Quaternion.identity, tip.localRotation), bend - 0.5f, bend + 0.5f);
            Object.Destroy(wings);
        }

        [Fact]
        public void FlagsAndAttitudePackIntoOneIntEachAndChangesAloneAreWritten()
        {
            Player player = _host.Host.Player;
            ZDO zdo = player.GetComponent<ZNetView>().GetZDO();
            WingNetworkState.PublishFlags(player, WingFlightState.Glide, true, true);
            Assert.Equal(4 | 1 << 8 | 1 << 9, zdo.GetInt(Key("visual.flags")));
            // pitch -12.34 -> -123 tenths in the low half (0xFF85), bank 45 -> 450 (0x01C2) in the high half.
            WingNetworkState.PublishAttitude(player, -12.34f, 45f);
            Assert.Equal(0x01C2FF85, zdo.GetInt(Key("visual.attitude")));
            Assert.True(WingNetworkState.TryRead(player, out WingNetworkState.Snapshot snapshot));
            Assert.Equal((WingFlightState.Glide, true, true, -12.3f, 45f), (snapshot.State, snapshot.WaterLaunch, snapshot.Powered, snapshot.Pitch, snapshot.Bank));

            // The same values are not written again.
            zdo.Set(Key("visual.flags"), 7);
            WingNetworkState.PublishFlags(player, WingFlightState.Glide, true, true);
            Assert.Equal(7, zdo.GetInt(Key("visual.flags")));
            // An unknown state id reads as Grounded.
            Assert.True(WingNetworkState.TryRead(player, out snapshot));
            Assert.Equal(WingFlightState.Grounded, snapshot.State);
            // Angles beyond ±180 are clamped.
            WingNetworkState.PublishAttitude(player, 500f, -500f);
            Assert.True(WingNetworkState.TryRead(player, out snapshot));
            Assert.Equal((180f, -180f), (snapshot.Pitch, snapshot.Bank));
        }

        [Fact]
        public void CommandAndAnimationSequencesResumeFromTheZdoAndSkipZeroWhenTheyWrap()
        {
            Player player = _host.Host.Player;
            ZDO zdo = player.GetComponent<ZNetView>().GetZDO();
            // A new publisher resumes from what the ZDO holds: here the last 24-bit sequence.
            zdo.Set(Key("visual.command"), 2 << 24 | 0xFFFFFF);
            zdo.Set(Key("visual.animation"), 5 << 24 | 0xFFFFFF);
            WingNetworkState.PublishCommand(player, Command.None);
            WingNetworkState.PublishCommand(player, Command.FlightFlap);
            WingNetworkState.PublishAnimation(player, Anim.None);
            WingNetworkState.PublishAnimation(player, Anim.FlightFlap);
            Assert.True(WingNetworkState.TryRead(player, out WingNetworkState.Snapshot snapshot));
            Assert.Equal((Command.FlightFlap, 1 << 24 | 1), (snapshot.Command, snapshot.CommandValue));
            Assert.Equal((Anim.FlightFlap, 12 << 24 | 1), (snapshot.Animation, snapshot.AnimationValue));
            // A repeated command still changes the value.
            WingNetworkState.PublishCommand(player, Command.FlightFlap);
            Assert.Equal(1 << 24 | 2, zdo.GetInt(Key("visual.command")));
        }

        [Fact]
        public void EquippedHashIsTheItemPrefabsAndZeroMeansNone()
        {
            Player player = _host.Host.Player;
            WingDefinition tyr = WingCatalog.FindByItemHash("TyrWings_Item".GetStableHashCode());
            Assert.Equal("TyrWings_Item", tyr.ItemPrefab);
            Assert.Null(WingCatalog.FindByItemHash(0));
            Assert.Null(WingCatalog.FindByItemHash("CapeDeerHide".GetStableHashCode()));

            // Nothing is worn here, so the published hash decides.
            WingNetworkState.PublishEquipment(player, tyr);
            Assert.Equal("TyrWings_Item".GetStableHashCode(), player.GetComponent<ZNetView>().GetZDO().GetInt(Key("equipment.wing")));
            Assert.True(WingNetworkState.TryGetEquipped(player, out WingDefinition read));
            Assert.Same(tyr, read);
            Assert.True(WingNetworkState.HasEquipped(player, tyr));
            WingNetworkState.PublishEquipment(player, null);
            Assert.False(WingNetworkState.TryGetEquipped(player, out _));
            Assert.False(WingNetworkState.HasEquipped(player, tyr));
        }
    }
}
