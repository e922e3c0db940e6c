using System.Linq;
using UnityEngine;
using WingsOfTheForgottenGods.Abilities.Tyr;
using WingsOfTheForgottenGods.Flight;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    [Collection("Host")]
    public sealed class TyrTests
    {
        private readonly HostFixture _host;
        public TyrTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        private Character Troll => _host.Host.Creatures.Single();

        [Fact]
        public void BladeVolleyAimsFiresKnivesThatHitTheCreatureAndCoolsDown()
        {
            Player player = _host.Host.Player;
            // A Troll is tall enough for the knives, flying level from above the shoulders, to meet it.
            // "hold 0.1": the wings are set up by the plugin's next Update, after that frame's controls.
            _host.Run("wfg.wings equip tyr", "spawn Troll 10", "hold 0.1", "hold 0.8 SecondaryAttack");
            Assert.Equal(30f, player.GetStamina(), 2);
            Assert.True(WingFlightRuntime.BlocksAttacks(player));
            Assert.Equal(0f, player.GetComponentsInChildren<Animator>().Single(animator => animator.name != "Visual").speed);
            Assert.InRange(GameCamera.instance.m_currentFov, 50.7f, 52f);
            Assert.Equal(1f, player.GetAttackDrawPercentage());

            // On release the strike plays on to its release event, which fires the volley.
            Assert.DoesNotContain("missed", _host.Run("hold 0.3"));
            Projectile knife = Object.FindObjectOfType<Projectile>();
            Assert.NotNull(knife);
            Assert.False(knife.m_visual.activeSelf);
            Assert.Contains(knife.GetComponentsInChildren<Transform>(), child => child.name == "tyr_blade_projectile_visual");

            _host.Run("hold 1");
            // 3 knives at quality 1, each 62 pierce split into 31 slash + 31 pierce, × 1.0 × skill factor 0.5.
            Assert.Equal(600f - 3 * 31f, Troll.GetHealth(), 2);
            Assert.InRange(GameCamera.instance.m_currentFov, 64.9f, 65f);

            float stamina = player.GetStamina();
            _host.Run("hold 0.1 SecondaryAttack", "hold 1");
            Assert.True(player.GetStamina() >= stamina);
            Assert.Equal(507f, Troll.GetHealth(), 2);
            // 10 s after the volley the next one fires.
            _host.Run("hold 9", "hold 0.1 SecondaryAttack", "hold 1");
            Assert.Equal(600f - 6 * 31f, Troll.GetHealth(), 2);
        }

        [Fact]
        public void VolleyIsRefusedWhilePendingAndFiresThroughTheTimeoutWhenTheReleaseEventIsMissed()
        {
            Player player = _host.Host.Player;
            _host.Run("wfg.wings equip tyr", "spawn Troll 8", "hold 0.1", "hold 0.1 SecondaryAttack", "hold 0.04", "hold 0.1 SecondaryAttack");
            Assert.Equal(30f, player.GetStamina(), 2);
            // Jumping turns the strike into a glide, whose clip carries no release event.
            string printed = _host.Run("hold 0.1 Jump", "hold 2");
            Assert.Contains("release event was missed; firing through the safety timeout", printed);
            Assert.Equal(600f - 3 * 31f, Troll.GetHealth(), 2);
        }

        [Fact]
        public void VolleyRules()
        {
            Vector3 forward = Vector3.forward, up = Vector3.up;
            Assert.False(TyrBladeVolley.SelectLeftWing(forward, forward, up));
            Assert.True(TyrBladeVolley.SelectLeftWing(Quaternion.Euler(0f, -10f, 0f) * forward, forward, up));
            Assert.False(TyrBladeVolley.SelectLeftWing(Quaternion.Euler(0f, -3f, 0f) * forward, forward, up));
            Assert.False(TyrBladeVolley.SelectLeftWing(up, forward, up));

            Assert.Equal(0f, TyrBladeVolley.FanYawDegrees(0, 1));
            Assert.Equal(new[] { -2.5f, 0f, 2.5f }, Enumerable.Range(0, 3).Select(i => TyrBladeVolley.FanYawDegrees(i, 3)));
            Assert.Equal(2.5f, TyrBladeVolley.FanYawDegrees(5, 6), 4);

            HitData.DamageTypes damage = new HitData.DamageTypes { m_slash = 30f, m_pierce = 10f, m_blunt = 7f };
            TyrBladeVolley.SplitBladePhysicalDamage(ref damage);
            Assert.Equal((20f, 20f, 7f), (damage.m_slash, damage.m_pierce, damage.m_blunt));

            Assert.Equal(0f, TyrBladeVolley.AimFocusFromElapsed(0f));
            Assert.Equal(0.5f, TyrBladeVolley.AimFocusFromElapsed(0.24f), 4);
            Assert.Equal(1f, TyrBladeVolley.AimFocusFromElapsed(2f));

            Assert.Equal(65f, TyrBladeVolley.AimCameraFov(65f, 0f));
            Assert.Equal(50.7f, TyrBladeVolley.AimCameraFov(65f, 1f), 3);
            Assert.Equal(50.7f, TyrBladeVolley.AimCameraFov(65f, 3f), 3);
        }

        [Fact]
        public void BowDrawsInTheAirWhileClimbingWithItsHeadingLockedButNotInPoweredFlight()
        {
            Player player = _host.Host.Player;
            _host.Run("give BowFineWood", "equip BowFineWood", "wfg.wings equip tyr", "hold 1.1", "hold 3 Jump");
            // Without a draw, Left turns the climbing body; drawing holds the heading.
            _host.Run("hold 0.2 Jump Left");
            Vector3 heading = player.transform.forward;
            Assert.True(heading.z < 0.9f);
            _host.Run("hold 0.5 Jump Attack Left");
            Assert.InRange(player.GetAttackDrawPercentage(), 0.4f, 0.5f);
            Assert.Equal(1f, Vector3.Dot(heading, player.transform.forward), 4);

            // Powered flight: the game's rules, no draw starts in the air.
            _host.Run("hold 0.5 Run", "hold 0.5 Run Attack");
            Assert.Equal(0f, player.GetAttackDrawPercentage());
        }
    }
}
