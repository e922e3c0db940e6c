/*
 * Flies the wings (mostly Hraesvelgr) through the host's scripted input ("hold <seconds>
 * <buttons>", teleport, water, die). It checks the logged state changes and wingbeat frames in
 * order, along with stamina, health, velocity, heading, camera pitch, body pose and the runtime
 * wing visual. Run fails a test on any logged error, and States reduces the output to the
 * transition list, so sequences are compared exactly. The later tests call the pure pieces
 * directly (WingFlightRules, WingStamina, EquipmentLoad, WingAerodynamics, SteerGlide) with
 * hand-worked numbers. Each test starts with a new player from the constructor.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Visuals;
using Xunit;
using R = WingsOfTheForgottenGods.Flight.WingFlightRules;
using S = WingsOfTheForgottenGods.Flight.WingFlightState;

namespace WingsOfTheForgottenGods.Tests
{
    [Collection("Host")]
    public sealed class FlightTests
    {
        private readonly HostFixture _host;
        public FlightTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        private Player Player => _host.Host.Player;

        // The visual components run every frame: none may throw.
        private string Run(params string[] lines)
        {
            string output = _host.Run(lines);
            // Any line with the "[Error" prefix fails the test, whichever command caused it.
            Assert.DoesNotContain("[Error", output);
            return output;
        }

        // The logged "Flight state A -> B" and "Wing power frame" steps.
        private string[] States(params string[] lines) =>
            Regex.Matches(Run(lines), @"(?:Flight state |Wing power frame )(\S+(?: -> \w+)?)").Select(match => match.Groups[1].Value).ToArray();

        /// <summary>
        /// Finds the wing visual by name, including inactive children; it gives null when none is
        /// attached.
        /// </summary>
        private GameObject Wings() =>
            Player.GetComponentsInChildren<Transform>(true).FirstOrDefault(child => child.name == "hraesvelgr_wings_visual_runtime")?.gameObject;

        /// <summary>
        /// Heading in degrees: 0 faces +z and positive angles turn toward +x, so a right turn makes
        /// it larger.
        /// </summary>
        private float Heading() => Mathf.Atan2(Player.transform.forward.x, Player.transform.forward.z) * Mathf.Rad2Deg;

        /// <summary>
        /// Vectors match when they are less than 1 mm apart.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.001f);

        [Fact]
        public void WingsTakeOffClimbGlideAndLandWithoutFallDamage()
        {
            Run("wfg.wings equip hraesvelgr", "hold 0.1");
            // A held Jump leaves the ground as Airborne, then Takeoff with one wingbeat frame,
            // then Climb.
            Assert.Equal(new[] { "Grounded -> Airborne", "Airborne -> Takeoff", "Jump#24", "Takeoff -> Climb" }, States("hold 3 Jump"));
            // Two whole seconds of 3 (ClimbStaminaPerSecond) × 0.9 (hraesvelgr, quality 1) × 1 (light load).
            Assert.Equal(50f - 2 * 2.7f, Player.GetStamina(), 3);
            Assert.True(Player.transform.position.y > 6f);

            // Letting go of Jump turns Climb into Glide, and the glide costs no stamina.
            Assert.Equal(new[] { "Climb -> Glide" }, States("hold 2"));
            Assert.Equal(50f - 2 * 2.7f, Player.GetStamina(), 3);
            // GlideDescentSpeed, plus the frame of gravity the body step adds after the walk velocity.
            Assert.InRange(Player.GetVelocity().y, -2.5f - 9.81f * 0.02f - 0.001f, -2f);

            Assert.Equal(new[] { "Glide -> Grounded" }, States("hold 3"));
            // Health stays at 25: landing from the glide does no fall damage.
            Assert.Equal(25f, Player.GetHealth());

            // Without a takeoff: a tap of Jump, then a press in the air; or a fall of GlideDelaySeconds (1 s).
            Assert.Equal(new[] { "Grounded -> Airborne", "Airborne -> Glide" }, States("hold 0.02 Jump", "hold 0.3", "hold 0.02 Jump"));
            Run("hold 3", "teleport 0 40 0", "hold 1.5");
            Assert.Contains("state=Airborne", Run("wfg.wings status"));
            // The 1.5 s after the teleport still count as Airborne in status; the next 0.6 s bring
            // the Glide.
            Assert.Equal(new[] { "Airborne -> Glide" }, States("hold 0.6"));
        }

        [Fact]
        public void EquipBuildsTheVisualAndUnequipTeleportOrDeathClearIt()
        {
            Run("wfg.wings equip hraesvelgr", "hold 0.1");
            GameObject wings = Wings();
            // Each Component here goes through Unity's bool conversion, which is false for a
            // missing one.
            Assert.True(wings.GetComponent<WingFollower>() && wings.GetComponent<WingSecondaryMotion>()
                && wings.GetComponent<WingPlayerFlightPose>() && wings.GetComponentInChildren<WingAnimationEventReceiver>());

            Run("teleport 0 0 20", "hold 0.1");
            // Unity's == reports a destroyed object as null, while Assert.Null would see the C#
            // reference, which is still set.
            Assert.True(wings == null);
            Assert.Contains("wings are not equipped", Run("wfg.wings status"));
            Run("hold 1");
            Assert.NotNull(wings = Wings());

            // Equipping the worn item again during the climb takes the wings off, ending in
            // Grounded; the fall that follows with no wings costs health.
            Assert.Equal("Climb -> Grounded", States("hold 2.5 Jump", "equip HraesvelgrWings_Item", "hold 0.1").Last());
            Assert.True(wings == null);
            Run("hold 3");
            Assert.True(Player.GetHealth() < 20f);

            Run("equip HraesvelgrWings_Item", "hold 0.1");
            // The body is kept because the Player property follows the host after "die". Describe
            // is then asked about the dead player.
            Player body = Player;
            wings = Wings();
            Assert.Equal("Climb -> Grounded", States("hold 2 Jump", "die", "hold 0.1").Last());
            Assert.True(wings == null);
            Assert.Equal("wings are not equipped", WingFlightRuntime.Describe(body));
        }

        [Fact]
        public void PoweredFlightSteersAndOwnsControlsCameraAndPose()
        {
            Transform camera = GameCamera.instance.transform;
            Animator body = Player.m_visual.GetComponent<Animator>();
            Transform hips = body.GetBoneTransform(HumanBodyBones.Hips), chest = body.GetBoneTransform(HumanBodyBones.UpperChest);
            Run("wfg.wings equip hraesvelgr", "hold 0.5");
            // The camera is level before the player flies.
            Assert.Equal(0f, camera.forward.y, 3);

            // Holding Run after the climb switches to powered Flight, and the camera then pitches
            // down.
            Assert.Equal("Climb -> Flight", States("hold 2 Jump", "hold 1 Run").Last());
            Assert.True(camera.forward.y < -0.01f);
            // The pose pitches the body forward (FlightBodyPitchDegrees) and the wings follow the chest.
            Assert.InRange(Quaternion.Angle(hips.rotation, Player.transform.rotation), 60f, 70f);
            // The wings sit at a fixed offset in the chest's own space: (0, -0.05, -0.14) rotated
            // by the chest.
            Near(chest.position + chest.rotation * new Vector3(0f, -0.05f, -0.14f), Wings().transform.position);

            Run("hold 0.5 Run Forward Attack");
            Assert.False(Player.InAttack());
            // In Flight, attacks are refused and the move direction stays zero even with Forward
            // held.
            Assert.Equal(Vector3.zero, Player.GetMoveDir());
            float drain = 10f;
            // This call runs through every status effect the player has, and one of them zeroes
            // the vanilla run drain during Flight.
            Player.GetSEMan().ModifyRunStaminaDrain(10f, ref drain, Vector3.forward);
            Assert.Equal(0f, drain);
            // One whole second: 1.5 (FlightStaminaPerSecond) × 0.9, doubled with Forward.
            float stamina = Player.GetStamina();
            Run("hold 1 Run Forward");
            Assert.Equal(2.7f, stamina - Player.GetStamina(), 3);

            Run("hold 1 Run Jump");
            // Jump lifts the flight, Backward dives it, and Right and Left turn the heading by
            // more than 30° each way.
            Assert.True(Player.GetVelocity().y > 1f);
            Run("hold 1.5 Run Backward");
            Assert.True(Player.GetVelocity().y < -1f);
            float heading = Heading();
            Run("hold 1.5 Run Right");
            Assert.True(Heading() - heading > 30f);
            heading = Heading();
            Run("hold 2 Run Left");
            Assert.True(heading - Heading() > 30f);

            // With 1 stamina left, Flight drops to Glide, and the body pose returns upright within
            // another 0.5 s.
            Player.UseStamina(Player.GetStamina() - 1f);
            Assert.Contains("Flight -> Glide", States("hold 1.5 Run"));
            Run("hold 0.5 Run");
            Assert.Equal(0f, Quaternion.Angle(hips.rotation, Player.transform.rotation), 1);
        }

        [Fact]
        public void WaterLaunchCostsFifteenStaminaAndLettingGoEndsBackInTheWater()
        {
            Run("wfg.wings equip hraesvelgr", "water 1", "hold 0.5");
            // In water, Jump goes straight from Grounded to Takeoff. Two wingbeats, with a Takeoff
            // -> Takeoff step between them, lead to Climb.
            Assert.Equal(new[] { "Grounded -> Takeoff", "Takeoff#24", "Takeoff -> Takeoff", "Takeoff#24", "Takeoff -> Climb" }, States("hold 2 Jump"));
            // 15 pays for the water launch and 2.7 for one whole second of climbing.
            Assert.Equal(50f - 15f - 2.7f, Player.GetStamina(), 3);

            Assert.Equal("Glide -> Grounded", States("hold 5").Last());
            float stamina = Player.GetStamina();
            // A short press that is let go ends the takeoff back on the ground. It still costs at
            // least the 15 launch points, and the player is swimming again.
            Assert.Equal(new[] { "Grounded -> Takeoff", "Takeoff#24", "Takeoff -> Grounded" }, States("hold 0.3 Jump", "hold 0.5"));
            Assert.True(stamina - Player.GetStamina() >= 15f);
            Run("hold 0.5");
            Assert.True(Player.IsSwimming());
        }

        [Fact]
        public void FlightRulesDecideLaunchPitchBankAndWhatFlightBlocks()
        {
            Assert.True(R.WaitForJumpApex(true, false, 2f, 1.5f));
            Assert.False(R.WaitForJumpApex(true, true, 2f, 1.5f));
            Assert.False(R.WaitForJumpApex(false, false, 2f, 1.5f));
            Assert.Equal(0f, R.PitchTarget(true, true, 35f, 55f, 1f));
            // 17.5 is 35 scaled by 0.5, and -55 is the full 55 with the opposite sign.
            Assert.Equal(17.5f, R.PitchTarget(true, false, 35f, 55f, 0.5f));
            Assert.Equal(-55f, R.PitchTarget(false, true, 35f, 55f, 0f));
            Assert.Equal(-40f, R.BankTarget(3f, 40f));
            // -5 moves toward -0.65 by 16 × 0.02 = 0.32, giving -4.68.
            Assert.Equal(-4.68f, R.ArrestFall(-5f, -0.65f, 16f, 0.02f), 4);
            foreach (S state in System.Enum.GetValues<S>())
            {
                // Vanilla run drain is suppressed only in Takeoff, Climb and Flight, and attacks
                // are blocked only in Flight and Exhausted.
                Assert.Equal(state == S.Takeoff || state == S.Climb || state == S.Flight, R.SuppressVanillaRunDrain(state));
                Assert.Equal(state == S.Flight || state == S.Exhausted, R.BlocksAttacks(state));
            }
        }

        [Fact]
        public void StaminaIsChargedInWholeSecondsAndLoadStepsItsMultiplierOrTakesTheLift()
        {
            var stamina = new WingStamina(WingCatalog.Hraesvelgr, 1);
            Player p = Player;
            stamina.Tick(p, S.Takeoff, 0.5f);
            stamina.Tick(p, S.Climb, 0.99f);
            // Nothing is charged yet: the 0.5 s of Takeoff do not carry into the Climb count,
            // which reaches 1.01 s only after the next 0.02 s.
            Assert.Equal(50f, p.GetStamina());
            stamina.Tick(p, S.Climb, 0.02f);
            Assert.Equal(50f - 2.7f, p.GetStamina(), 3);
            // A switch restarts the Climb count left at 0.7 s and adds nothing for its own frame.
            stamina.Tick(p, S.Climb, 0.69f);
            stamina.Tick(p, S.Flight, 0.5f);
            stamina.Tick(p, S.Flight, 0.5f, true);
            Assert.Equal(50f - 2.7f, p.GetStamina(), 3);
            stamina.Tick(p, S.Flight, 0.5f, true);
            // The two 0.5 s Flight ticks flagged true make one whole second at 1.5 × 0.9 × 2 =
            // 2.7.
            Assert.Equal(50f - 5.4f, p.GetStamina(), 3);
            // A mode that does not drain clears the count.
            stamina.Tick(p, S.Glide, 0.9f);
            stamina.Tick(p, S.Climb, 0.5f);
            stamina.Tick(p, S.Climb, 0.99f);
            // After Glide clears the count, the 0.5 s switch frame into Climb is not counted, so
            // 0.99 s stays under a whole second.
            Assert.Equal(50f - 5.4f, p.GetStamina(), 3);
            p.UseStamina(p.GetStamina() - 1f);
            // The next 0.02 s completes a second that costs 2.7, more than the 1 point left, so
            // Tick returns false.
            Assert.False(stamina.Tick(p, S.Climb, 0.02f));

            float[] ratios = { 0.2f, 0.21f, 0.6f, 0.8f, 0.81f };
            // Load ratios step the multiplier by 0.25: up to 0.2 gives 1, just above 0.2 gives
            // 1.25, 0.6 gives 1.5, 0.8 gives 1.75 and above 0.8 gives 2.
            Assert.Equal(new[] { 1f, 1.25f, 1.5f, 1.75f, 2f }, ratios.Select(EquipmentLoad.StaminaMultiplierForRatio));
            Assert.True(EquipmentLoad.CanGenerateLiftForRatio(1f));
            Assert.False(EquipmentLoad.CanGenerateLiftForRatio(1.01f));
            Run("give BlackMetal 10");
            Assert.Equal(120f / 300f, EquipmentLoad.Ratio(p), 4);
            Run("wfg.wings equip hraesvelgr", "give BlackMetal 30", "hold 0.1");
            // With 40 BlackMetal in all, the load leaves no lift: the jump goes Airborne and lands
            // again with no Takeoff.
            Assert.Equal(new[] { "Grounded -> Airborne", "Airborne -> Grounded" }, States("hold 3 Jump"));
        }

        [Fact]
        public void AirspeedStaysBetweenEntrySpeedAndMaxDiveSpeed()
        {
            var air = new WingAerodynamics();
            air.BeginPoweredFlight(new Vector3(0f, -3f, 2f));
            // The entry speed of 9 replaces the slower starting velocity (about 3.6).
            Assert.Equal(9f, air.Airspeed);
            // Tyr: no tailwind on the bounds. Ten seconds of a nose-up coast, then of a boosted dive.
            Vector3 velocity = new Vector3(0f, 0f, 13f);
            // 500 steps of 0.02 s make ten seconds. Coasting settles at the 9 floor, and the
            // boosted dive settles at the 28 ceiling.
            void Fly(bool boost) { for (int i = 0; i < 500; i++) air.Apply(Player, WingCatalog.Tyr, true, boost, !boost, boost, 0f, 1f, ref velocity, 0.02f); }
            Fly(false);
            Assert.Equal(9f, air.Airspeed, 4);
            Fly(true);
            Assert.Equal(28f, air.Airspeed, 4);
        }

        [Fact]
        public void SteerGlideDecaysSpeedAndTurnsTheHeadingAtTheTurnRate()
        {
            // Base speed 7.5, momentum decay 1.1 a second, turns of 120° a second.
            Vector3 Steer(Vector3 from, Vector3 to, float dt) => WingFlightPhysics.SteerGlide(from, to, 7.5f, 1.1f, 120f, dt);
            Vector3 ahead = new Vector3(0f, 0f, 7.5f), turned = new Vector3(3.75f, 0f, 6.4952f);
            // Speed moves toward the base 7.5 by 1.1 each second from either side: 10 becomes 8.9,
            // and rest becomes 1.1.
            Near(new Vector3(0f, 0f, 8.9f), Steer(new Vector3(0f, 0f, 10f), Vector3.zero, 1f));
            Near(new Vector3(1.1f, 0f, 0f), Steer(Vector3.zero, Vector3.right, 1f));
            // A quarter second at 120° a second turns 30°: 7.5 × (sin 30°, cos 30°) = (3.75,
            // 6.4952).
            Near(turned, Steer(ahead, Vector3.right, 0.25f));
            // A whole second could turn 120°, but the turn stops at the 90° target.
            Near(new Vector3(7.5f, 0f, 0f), Steer(ahead, Vector3.right, 1f));
            // Straight back: the heading still turns level.
            Near(turned, Steer(ahead, -Vector3.forward, 0.25f));
        }
    }
}
