/*
 * Holds the mod's tunable numbers as BepInEx float config entries and creates all of them in one
 * Bind call, with a default, a section and a description for each. Every field is null until Bind
 * runs, so the plugin must call it before any flight, visual, camera or combat code reads a Value.
 * All entries go through the Float helper, which tags every section except Camera as admin-only.
 * After binding, a few specific stored numbers are replaced by the current defaults.
 */
using BepInEx.Configuration;
using WingsOfTheForgottenGods.Core;

namespace WingsOfTheForgottenGods.Config
{
    internal static class WingConfig
    {
        /// <summary>
        /// Each field is assigned only in Bind; reading .Value earlier throws a
        /// NullReferenceException.
        /// </summary>
        internal static ConfigEntry<float> TakeoffHoldSeconds;
        internal static ConfigEntry<float> GlideDelaySeconds;
        internal static ConfigEntry<float> GlideDescentSpeed;
        internal static ConfigEntry<float> ExhaustedDescentSpeed;
        internal static ConfigEntry<float> GlideHorizontalSpeed;
        internal static ConfigEntry<float> FlightHorizontalSpeed;
        internal static ConfigEntry<float> ClimbSpeed;
        internal static ConfigEntry<float> TakeoffImpulseVelocity;
        internal static ConfigEntry<float> WaterLaunchImpulseVelocity;
        internal static ConfigEntry<float> WaterLaunchAcceleration;
        internal static ConfigEntry<float> PowerStrokeAcceleration;
        internal static ConfigEntry<float> SustainedClimbAcceleration;
        internal static ConfigEntry<float> HorizontalAcceleration;
        internal static ConfigEntry<float> VerticalAcceleration;
        internal static ConfigEntry<float> TurnSpeedDegrees;
        internal static ConfigEntry<float> GlideTurnSpeedDegrees;
        internal static ConfigEntry<float> FlightStaminaPerSecond;
        internal static ConfigEntry<float> ClimbStaminaPerSecond;
        internal static ConfigEntry<float> FlightFlapInterval;
        internal static ConfigEntry<float> FlightIdleFlapInterval;
        internal static ConfigEntry<float> AttachRight;
        internal static ConfigEntry<float> AttachUp;
        internal static ConfigEntry<float> AttachBack;
        internal static ConfigEntry<float> AttachPitch;
        internal static ConfigEntry<float> AttachYaw;
        internal static ConfigEntry<float> AttachRoll;
        internal static ConfigEntry<float> WingScale;
        internal static ConfigEntry<float> FeatherSoftnessDegrees;
        internal static ConfigEntry<float> WindResponse;
        internal static ConfigEntry<float> AirflowResponse;
        internal static ConfigEntry<float> EnvironmentCollisionResponse;
        internal static ConfigEntry<float> FlightBodyPitchDegrees;
        internal static ConfigEntry<float> FlightPoseBlendSeconds;
        /// <summary>
        /// The aerodynamics fields are stored under keys without the "Flight" prefix, for example
        /// FlightPitchUpDegrees is saved as Aerodynamics.PitchUpDegrees.
        /// </summary>
        internal static ConfigEntry<float> FlightPitchUpDegrees;
        internal static ConfigEntry<float> FlightPitchDownDegrees;
        internal static ConfigEntry<float> FlightBankDegrees;
        internal static ConfigEntry<float> FlightPitchResponse;
        internal static ConfigEntry<float> FlightBankResponse;
        internal static ConfigEntry<float> FlightBankTurnSpeed;
        internal static ConfigEntry<float> FlightMaxDiveSpeed;
        internal static ConfigEntry<float> FlightVelocityResponse;
        internal static ConfigEntry<float> FlightPoweredAcceleration;
        internal static ConfigEntry<float> FlightEntrySpeed;
        internal static ConfigEntry<float> FlightEntryBoostAcceleration;
        internal static ConfigEntry<float> FlightEntryBoostSeconds;
        internal static ConfigEntry<float> FlightClimbEnergyCost;
        internal static ConfigEntry<float> FlightDrag;
        internal static ConfigEntry<float> FlightCoastDeceleration;
        internal static ConfigEntry<float> FlightStrokeForwardAcceleration;
        internal static ConfigEntry<float> ClimbStrokeLiftAcceleration;
        /// <summary>
        /// These two camera values are the only section that Float leaves untagged, so each client
        /// keeps its own.
        /// </summary>
        internal static ConfigEntry<float> FlightCameraCenterHeight;
        internal static ConfigEntry<float> FlightCameraCenteringSpeed;
        internal static ConfigEntry<float> GlideMomentumDecay;
        internal static ConfigEntry<float> NidhoggTentacleDamagePerSecond;
        internal static ConfigEntry<float> NidhoggTentacleHealingFraction;

        /// <summary>
        /// BepInEx identifies a saved value by its section and key, so renaming either one makes a
        /// fresh entry with the default and leaves the old value unused in the file.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            TakeoffHoldSeconds = Float(config, "Input", "TakeoffHoldSeconds", 0.25f, "How long Jump must remain held before a vanilla jump can become takeoff.");
            GlideDelaySeconds = Float(config, "Flight", "GlideDelaySeconds", 1f, "Airborne falling time before automatic glide opens the wings.");
            GlideDescentSpeed = Float(config, "Flight", "GlideDescentSpeed", 2.5f, "Maximum downward speed during free glide.");
            // The default of 4.5 is above the free-glide 2.5, so a player without stamina to hold
            // altitude sinks almost twice as fast as in a plain glide.
            ExhaustedDescentSpeed = Float(config, "Flight", "ExhaustedDescentSpeed", 4.5f, "Maximum downward speed while steering without enough stamina to hold altitude.");
            GlideHorizontalSpeed = Float(config, "Flight", "GlideHorizontalSpeed", 7.5f, "Horizontal steering speed during glide.");
            // At 13.5 the fast-flight reference is 1.8 times the 7.5 glide steering speed.
            FlightHorizontalSpeed = Float(config, "Flight", "FlightHorizontalSpeed", 13.5f, "Reference fast-flight speed used for boost and climb authority.");
            ClimbSpeed = Float(config, "Flight", "ClimbSpeed", 4f, "Peak upward speed created by the animated power stroke.");
            TakeoffImpulseVelocity = Float(config, "Flight", "TakeoffImpulseVelocity", 5.5f, "Target upward velocity of the jump-apex power stroke.");
            WaterLaunchImpulseVelocity = Float(config, "Flight", "WaterLaunchImpulseVelocity", 5.5f, "Target upward velocity of the stronger water launch stroke.");
            WaterLaunchAcceleration = Float(config, "Flight", "WaterLaunchAcceleration", 12f, "Smooth upward acceleration after each water-launch power stroke.");
            PowerStrokeAcceleration = Float(config, "Flight", "PowerStrokeAcceleration", 12f, "Acceleration used to spread a wing impulse across several physics steps.");
            SustainedClimbAcceleration = Float(config, "Flight", "SustainedClimbAcceleration", 3.2f, "Extra climb acceleration added on top of gravity compensation.");
            HorizontalAcceleration = Float(config, "Flight", "HorizontalAcceleration", 12f, "Horizontal velocity change in metres per second squared.");
            VerticalAcceleration = Float(config, "Flight", "VerticalAcceleration", 15f, "Vertical velocity change during lift and altitude hold.");
            TurnSpeedDegrees = Float(config, "Flight", "TurnSpeedDegrees", 600f, "Maximum smooth yaw turn speed during powered movement.");
            GlideTurnSpeedDegrees = Float(config, "Flight", "GlideTurnSpeedDegrees", 120f, "Maximum gradual yaw turn speed during free glide.");
            FlightStaminaPerSecond = Float(config, "Stamina", "FlightStaminaPerSecond", 1.5f, "Base active-flight stamina tick at 50-75 percent carried load.");
            // By default climbing costs twice the stamina of level flight: 3 against 1.5 per
            // second at the stated load band.
            ClimbStaminaPerSecond = Float(config, "Stamina", "ClimbStaminaPerSecond", 3f, "Base climb stamina tick at 50-75 percent carried load.");
            FlightFlapInterval = Float(config, "Animation", "FlightFlapInterval", 1f, "Seconds between living power strokes during horizontal flight.");
            // With the defaults a coasting stroke comes every 4.5 seconds, against one every
            // second in active horizontal flight.
            FlightIdleFlapInterval = Float(config, "Animation", "FlightIdleFlapInterval", 4.5f, "Seconds between light visual wing strokes while coasting in powered flight.");
            // The six attach values place and rotate the wings relative to the chest, and
            // WingScale sets their world size.
            AttachRight = Float(config, "Visual", "AttachRight", 0f, "Right offset from chest.");
            AttachUp = Float(config, "Visual", "AttachUp", -0.05f, "Up offset from chest.");
            AttachBack = Float(config, "Visual", "AttachBack", 0.14f, "Back offset from chest.");
            AttachPitch = Float(config, "Visual", "AttachPitch", 0f, "Wing attachment pitch.");
            AttachYaw = Float(config, "Visual", "AttachYaw", 0f, "Wing attachment yaw.");
            AttachRoll = Float(config, "Visual", "AttachRoll", 0f, "Wing attachment roll.");
            WingScale = Float(config, "Visual", "WingScale", 1f, "World scale of the wings.");
            FeatherSoftnessDegrees = Float(config, "Visual", "FeatherSoftnessDegrees", 4.2f, "Maximum secondary bend applied to the structural wing chain and feather-tip bones.");
            WindResponse = Float(config, "Visual", "WindResponse", 0.8f, "How strongly ambient Valheim wind flexes the feather tips.");
            AirflowResponse = Float(config, "Visual", "AirflowResponse", 0.12f, "How strongly movement through the air flexes the feather tips.");
            EnvironmentCollisionResponse = Float(config, "Visual", "EnvironmentCollisionResponse", 1f, "How strongly feather tips yield when their bone segments touch world geometry.");
            FlightBodyPitchDegrees = Float(config, "Visual", "FlightBodyPitchDegrees", 68f, "Forward body pitch during powered flight.");
            FlightPoseBlendSeconds = Float(config, "Visual", "FlightPoseBlendSeconds", 0.4f, "Seconds used to blend the player into and out of the powered-flight pose.");
            // Pitch, bank and their response speeds are in degrees and degrees per second. The 35
            // degree climb limit is kept smaller than the 55 degree dive limit.
            FlightPitchUpDegrees = Float(config, "Aerodynamics", "PitchUpDegrees", 35f, "Maximum nose-up angle while holding Jump in powered flight.");
            FlightPitchDownDegrees = Float(config, "Aerodynamics", "PitchDownDegrees", 55f, "Maximum dive angle while holding Backward in powered flight.");
            FlightBankDegrees = Float(config, "Aerodynamics", "BankDegrees", 40f, "Maximum visual and aerodynamic bank while steering left or right.");
            FlightPitchResponse = Float(config, "Aerodynamics", "PitchResponse", 55f, "Pitch change speed in degrees per second.");
            FlightBankResponse = Float(config, "Aerodynamics", "BankResponse", 85f, "Bank change and automatic return speed in degrees per second.");
            FlightBankTurnSpeed = Float(config, "Aerodynamics", "BankTurnSpeed", 72f, "Yaw turn speed at maximum bank.");
            FlightMaxDiveSpeed = Float(config, "Aerodynamics", "MaxDiveSpeed", 28f, "Maximum airspeed retained from a long dive.");
            FlightVelocityResponse = Float(config, "Aerodynamics", "VelocityResponse", 5f, "How quickly actual velocity follows the aerodynamic flight vector.");
            FlightPoweredAcceleration = Float(config, "Aerodynamics", "PoweredAcceleration", 7.5f, "Forward acceleration while Forward is held in powered flight.");
            // EntrySpeed sets a floor of 9 and MaxDiveSpeed a ceiling of 28 on the airspeed
            // described for powered flight.
            FlightEntrySpeed = Float(config, "Aerodynamics", "EntrySpeed", 9f, "Minimum forward airspeed preserved throughout powered flight.");
            FlightEntryBoostAcceleration = Float(config, "Aerodynamics", "EntryBoostAcceleration", 10f, "Additional forward acceleration during the first powered-flight wing stroke.");
            FlightEntryBoostSeconds = Float(config, "Aerodynamics", "EntryBoostSeconds", 0.8f, "Duration of the initial wing-stroke acceleration when powered flight begins.");
            FlightClimbEnergyCost = Float(config, "Aerodynamics", "ClimbEnergyCost", 0.35f, "Fraction of gravity energy charged against airspeed while pitching upward.");
            FlightDrag = Float(config, "Aerodynamics", "Drag", 0.32f, "Continuous aerodynamic speed loss outside a dive.");
            FlightCoastDeceleration = Float(config, "Aerodynamics", "CoastDeceleration", 0.75f, "Additional gradual airspeed loss while Forward is not held in powered flight.");
            FlightStrokeForwardAcceleration = Float(config, "Aerodynamics", "StrokeForwardAcceleration", 4.5f, "Forward acceleration synchronized with visible flight downstrokes.");
            ClimbStrokeLiftAcceleration = Float(config, "Aerodynamics", "ClimbStrokeLiftAcceleration", 9f, "Strong lift synchronized with Jump-powered strokes during flight.");
            FlightCameraCenterHeight = Float(config, "Camera", "FlightCenterHeight", 1.05f, "Physical-player height kept in the center of the flight camera.");
            FlightCameraCenteringSpeed = Float(config, "Camera", "FlightCenteringSpeed", 7f, "How smoothly the level flight camera recenters on the player.");
            // Bound after the camera entries but saved under the Aerodynamics section, because
            // BepInEx groups entries by section name, not by the order of calls.
            GlideMomentumDecay = Float(config, "Aerodynamics", "GlideMomentumDecay", 1.1f, "How slowly excess dive speed fades after returning to free glide.");
            NidhoggTentacleDamagePerSecond = Float(config, "Combat", "NidhoggTentacleDamagePerSecond", 12f, "Base true damage dealt by each Nidhogg binding tick before wing-quality scaling.");
            // At base damage, 12 per tick with a fraction of 0.35 gives 0.35 × 12 = 4.2 health
            // back to the caster.
            NidhoggTentacleHealingFraction = Float(config, "Combat", "NidhoggTentacleHealingFraction", 0.35f, "Fraction of Nidhogg tentacle damage returned to the caster as health.");

            // Migration for configuration files created by the first build.
            if (System.Math.Abs(AttachUp.Value - -0.18f) < 0.0001f) AttachUp.Value = -0.05f;
            // These checks run on every Bind, so a value the player set on purpose to one of these
            // exact numbers is replaced again at each launch. The 0.0001 tolerance compares floats
            // read from text without needing exact equality. Example: a stored AttachBack of 0.10
            // becomes 0.14.
            if (System.Math.Abs(AttachBack.Value - 0.10f) < 0.0001f) AttachBack.Value = 0.14f;
            if (System.Math.Abs(GlideDelaySeconds.Value - 1.25f) < 0.0001f) GlideDelaySeconds.Value = 1f;
            if (System.Math.Abs(FlightHorizontalSpeed.Value - 9f) < 0.0001f) FlightHorizontalSpeed.Value = 13.5f;
            // Either of two stored values, 7 or 10, maps to the same default of 5.5.
            if (System.Math.Abs(WaterLaunchImpulseVelocity.Value - 7f) < 0.0001f || System.Math.Abs(WaterLaunchImpulseVelocity.Value - 10f) < 0.0001f) WaterLaunchImpulseVelocity.Value = 5.5f;
            // Stored flight stamina values of 0.5 or 1 become 1.5, and climb stamina values of 1
            // or 2 become 3 on the next line.
            if (System.Math.Abs(FlightStaminaPerSecond.Value - 0.5f) < 0.0001f || System.Math.Abs(FlightStaminaPerSecond.Value - 1f) < 0.0001f) FlightStaminaPerSecond.Value = 1.5f;
            if (System.Math.Abs(ClimbStaminaPerSecond.Value - 1f) < 0.0001f || System.Math.Abs(ClimbStaminaPerSecond.Value - 2f) < 0.0001f) ClimbStaminaPerSecond.Value = 3f;
            // A stored stroke acceleration of 34 drops to 12, which changes how a wing impulse is
            // spread over physics steps.
            if (System.Math.Abs(PowerStrokeAcceleration.Value - 34f) < 0.0001f) PowerStrokeAcceleration.Value = 12f;
            if (System.Math.Abs(FlightPoweredAcceleration.Value - 2.4f) < 0.0001f) FlightPoweredAcceleration.Value = 7.5f;
            if (System.Math.Abs(FeatherSoftnessDegrees.Value - 2.2f) < 0.0001f) FeatherSoftnessDegrees.Value = 4.2f;
        }

        /// <summary>
        /// Every entry in Bind is created through this helper, so its tagging rule covers all
        /// sections.
        /// </summary>
        private static ConfigEntry<float> Float(ConfigFile config, string section, string key, float value, string description)
        {
            // Entries outside Camera get ConfigurationManagerAttributes with IsAdminOnly, so tools
            // that honour that attribute treat them as admin-controlled. Camera entries get an
            // empty tag array and stay per-client.
            object[] tags = string.Equals(section, "Camera", System.StringComparison.Ordinal)
                ? System.Array.Empty<object>()
                : new object[] { new ConfigurationManagerAttributes { IsAdminOnly = true } };
            return config.Bind(section, key, value, new ConfigDescription(description, null, tags));
        }
    }
}
