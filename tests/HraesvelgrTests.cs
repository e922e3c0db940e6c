using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities;
using WingsOfTheForgottenGods.Abilities.Hraesvelgr;
using WingsOfTheForgottenGods.Items;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    /// <summary>
    /// Hraesvelgr wings: the Wingbeat, aerial combat and the tailwind.
    /// </summary>
    [Collection("Host")]
    public sealed class HraesvelgrTests
    {
        private readonly HostFixture _host;
        public HraesvelgrTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        private Player Player => _host.Host.Player;

        [Fact]
        public void WingbeatPushesAndStaggersLightEnemiesSparesHeavyOnesAndBossesAndCostsStaminaAndCooldown()
        {
            // "hold 0.1" lets a frame pass, so the wings are synced and no button is left held.
            string output = _host.Run("wfg.wings equip hraesvelgr", "spawn Greyling 3", "spawn Wolf 5", "spawn Troll 6",
                "spawn Eikthyr 4", "spawn Greyling 9", "hold 0.1", "hold 0.1 SecondaryAttack", "stats");
            Character[] creatures = _host.Host.Creatures.ToArray();
            // Greyling (5): pushed and staggered; Wolf (25, over the limit 10): pushed only; Troll (200): untouched;
            // the boss and the Greyling beyond 7.7 m: untouched. No damage to anyone.
            Assert.True(creatures[0].transform.position.z > 4f && creatures[0].IsStaggering());
            Assert.True(creatures[1].transform.position.z > 5.3f && !creatures[1].IsStaggering());
            Assert.Equal(new[] { 6f, 4f, 9f }, creatures.Skip(2).Select(creature => creature.transform.position.z));
            Assert.All(creatures.Skip(2), creature => Assert.False(creature.IsStaggering()));
            Assert.All(creatures, creature => Assert.Equal(creature.GetMaxHealth(), creature.GetHealth()));
            Assert.Single(output.Split('\n'), line => line.EndsWith(" staggered"));
            // 15 stamina and nothing for the weapon (its attack would cost 10 more); the cooldown shows.
            Assert.Equal(35f, Player.GetStamina(), 2);
            Assert.Contains("Legacy of Hraesvelgr [10]", output);

            // A second press within the cooldown does nothing.
            _host.Run("hold 0.02", "hold 0.02 SecondaryAttack");
            Assert.Equal(35f, Player.GetStamina(), 2);
            try
            {
                // Without cooldowns each press costs 15, until less than 15 is left.
                output = _host.Run("wfg.cooldown off", "stats", "hold 0.02", "hold 0.02 SecondaryAttack", "hold 0.02",
                    "hold 0.02 SecondaryAttack", "hold 0.02", "hold 0.02 SecondaryAttack");
                Assert.Contains("Legacy of Hraesvelgr [Ready]", output);
                Assert.Equal(5f, Player.GetStamina(), 2);
            }
            finally
            {
                _host.Run("wfg.cooldown on", "hold 0.02");
            }
        }

        [Fact]
        public void AttacksCostAFifthWhileGlidingAndFullOnTheGroundAndInPoweredFlight()
        {
            // Equipping is a minor action, so the first attack waits a second.
            _host.Run("wfg.wings equip hraesvelgr", "hold 1", "hold 0.1 Attack");
            Assert.Equal(40f, Player.GetStamina(), 2);

            Assert.Contains("state=Glide", _host.Run("hold 2 Jump", "hold 0.3", "wfg.wings status"));
            float before = Player.GetStamina();
            _host.Run("hold 0.1 Attack");
            Assert.Equal(before - 2f, Player.GetStamina(), 2);

            // Powered flight blocks attacks; an attack's cost there stays whole.
            Assert.Contains("state=Flight", _host.Run("hold 0.5 Run", "wfg.wings status"));
            float cost = 10f;
            Player.GetSEMan().ModifyAttackStaminaUsage(10f, ref cost);
            Assert.Equal(10f, cost);
        }

        [Fact]
        public void TailwindSpeedsUpGlideAndPoweredFlightAndHeadwindDoesNothing()
        {
            (float glide, float flight, string output) Fly(string wind)
            {
                _host.Host.NewPlayer();
                string printed = _host.Run("wfg.wings equip hraesvelgr", wind, "hold 2 Jump Forward", "hold 1 Forward");
                float glide = Player.GetVelocity().z;
                _host.Run("hold 1 Jump", "hold 1.5 Run");
                return (glide, Player.GetVelocity().z, printed);
            }

            var tail = Fly("wind 0 1");
            var head = Fly("wind 180 1");
            var side = Fly("wind 90 1");
            Assert.True(tail.glide > head.glide + 5f, tail.glide + " vs " + head.glide);
            Assert.True(tail.flight > head.flight + 3f, tail.flight + " vs " + head.flight);
            Assert.Equal(side.glide, head.glide, 3);
            Assert.Equal(side.flight, head.flight, 3);
            // The takeoff stroke aims at 1.2 times the configured 5.5 m/s.
            Assert.Contains("targetY=6.60", head.output);
        }

        [Fact]
        public void ProgressionTablesGiveRadiusStaggerLimitAndPushDistanceAndClampQuality()
        {
            Assert.Equal(new[] { 7.7f, 7.7f, 8.4f, 9.1f, 10.5f, 10.5f }, new[] { 0, 1, 2, 3, 4, 9 }.Select(q => (float)System.Math.Round(WingAbilityProgression.HraesvelgrRadius(q), 3)));
            Assert.Equal(new[] { 10f, 10f, 15f, 20f, 30f, 30f }, new[] { -1, 1, 2, 3, 4, 5 }.Select(WingAbilityProgression.HraesvelgrStaggerMassLimit));
            Assert.Equal(new[] { 10f, 8f, 6f, 4f, 2f, 0f }, new[] { 8f, 10f, 15f, 20f, 50f, 50.5f }.Select(WingAbilityProgression.HraesvelgrPushDistance));
            Assert.Equal(113.14f, CreatureWeightRules.PushForceForDistance(10f, 4f), 2);
            Assert.Equal(0f, CreatureWeightRules.PushForceForDistance(10f, 0f));
        }

        [Fact]
        public void TailwindFactorFollowsAlignmentAndIntensityOnlyForHraesvelgr()
        {
            WingDefinition wings = WingCatalog.Hraesvelgr;
            Vector3 north = Vector3.forward * 10f;
            float Maximum(string wind) { _host.Run(wind); return HraesvelgrWindFlight.MaximumSpeed(wings, Player, north, 20f); }

            // 20 * 1.15 * (1 + 0.25 * factor): full tailwind 1, a calm wind along 0.25, a headwind and a wind
            // more than about 81 degrees off 0.
            Assert.Equal(28.75f, Maximum("wind 0 1"), 3);
            Assert.Equal(24.4375f, Maximum("wind 0 0"), 3);
            Assert.Equal(23f, Maximum("wind 180 1"), 3);
            Assert.Equal(23f, Maximum("wind 82 1"), 3);
            _host.Run("wind 0 1");
            Assert.Equal(4.5f, HraesvelgrWindFlight.PoweredAcceleration(wings, Player, north), 3);
            Assert.Equal(0f, HraesvelgrWindFlight.PoweredAcceleration(WingCatalog.Tyr, Player, north));
            Assert.Equal(20f, HraesvelgrWindFlight.MaximumSpeed(WingCatalog.Tyr, Player, north, 20f));
            Assert.Equal(new[] { 6.6f, 5.5f }, new[] { wings, WingCatalog.Tyr }.Select(d => (float)System.Math.Round(HraesvelgrWindFlight.TakeoffVelocity(d, 5.5f), 3)));
            Assert.Equal(new[] { 4.6f, 4f }, new[] { wings, WingCatalog.Tyr }.Select(d => (float)System.Math.Round(HraesvelgrWindFlight.ClimbSpeed(d, 4f), 3)));
        }
    }
}
