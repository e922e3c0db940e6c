/*
 * Checks the plugin's startup output through a shared host: the settings file's layout and tags,
 * rewriting of old default values on rebind, a complete translation table per language served
 * through Jotunn, wing items registered with recipes and status effects, and the tooltip numbers
 * per quality. The constructor gives each test a fresh player. Console-driven tests send input
 * through _host.Run and assert on the text of "stats" reports. They split that text on "health "
 * so each report can be checked on its own. Tests that swap global state, such as the config
 * binding or the active language, restore it in finally blocks so the other tests see the plugin's
 * own state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;
using WingsOfTheForgottenGods.Config;
using WingsOfTheForgottenGods.Items;
using WingsOfTheForgottenGods.Localization;
using static WingsOfTheForgottenGods.Config.WingConfig;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    /// <summary>
    /// The shared "Host" collection makes xUnit run these tests one at a time against a single
    /// HostFixture, which matters because they change global singletons such as WingConfig,
    /// ObjectDB and the current language.
    /// </summary>
    [Collection("Host")]
    public sealed class StartJobsTests
    {
        private readonly HostFixture _host;
        /// <summary>
        /// Starting every test from a new player keeps equipment, quality upgrades and cooldowns
        /// from an earlier test out of the next one.
        /// </summary>
        public StartJobsTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        [Fact]
        public void SettingsFileHoldsEverySettingUnderItsSectionWithDescriptionAndAdminTag()
        {
            // (section, key, description line) of every "Key = value" line of the file.
            var found = new List<(string Section, string Key, string Description)>();
            // Reads the file the plugin wrote at startup, by a path relative to the host's working
            // directory.
            string[] lines = File.ReadAllLines("BepInEx/config/welreno.wingsoftheforgottengods.cfg");
            string section = null;
            // The parse relies on the file's layout: a "[Section]" header line, and each setting's
            // "## description" sitting on the line just above its "Key = value" line.
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].StartsWith('[')) section = lines[i].Trim('[', ']');
                else if (lines[i].Contains(" = ")) found.Add((section, lines[i].Split(" = ")[0], lines[i - 1]));
            // Distinct keeps first-seen order, so this checks both the set of sections and the
            // order in which they appear in the file.
            Assert.Equal(new[] { "Input", "Flight", "Stamina", "Animation", "Visual", "Aerodynamics", "Camera", "Combat" }, found.Select(f => f.Section).Distinct());

            // Treats every private static field of WingConfig as a ConfigEntry<float>, and a field
            // of any other type would make the cast throw; the 55 matches the key-line count
            // checked in StartTests.
            var entries = typeof(WingConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Select(field => (ConfigEntry<float>)field.GetValue(null)).ToList();
            Assert.Equal(55, entries.Count);
            foreach (ConfigEntry<float> entry in entries)
            {
                // Assert.Single needs each description to be unique in the file, because the
                // description is what ties an entry back to its line, key and section.
                var line = Assert.Single(found, f => f.Description == "## " + entry.Description.Description);
                object[] tags = entry.Description.Tags;
                // Camera settings carry no tags, while every other setting carries exactly one
                // ConfigurationManagerAttributes marked admin-only; the key is passed as the
                // failure message.
                if (line.Section == "Camera") Assert.Empty(tags);
                else Assert.True(Assert.IsType<ConfigurationManagerAttributes>(Assert.Single(tags)).IsAdminOnly, line.Key);
            }
        }

        [Fact]
        public void MigrationRewritesExactlyTheOldDefaultsAndKeepsOtherValues()
        {
            // A unique temp file per run keeps the migration away from the real settings file and
            // from earlier runs.
            string path = Path.Combine(Path.GetTempPath(), "wfg-migration-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                // The first old default of every migrated setting, and one custom value.
                Seed(path, "[Visual]\nAttachUp = -0.18\nAttachBack = 0.1\nFeatherSoftnessDegrees = 2.2\nWingScale = 1.3\n" +
                    "[Flight]\nGlideDelaySeconds = 1.25\nFlightHorizontalSpeed = 9\nWaterLaunchImpulseVelocity = 7\nPowerStrokeAcceleration = 34\n" +
                    "[Stamina]\nFlightStaminaPerSecond = 0.5\nClimbStaminaPerSecond = 1\n[Aerodynamics]\nPoweredAcceleration = 2.4\n");
                // Each migrated setting now reads its new default, so AttachUp seeded at -0.18
                // reads -0.05. WingScale, seeded at a non-default 1.3, keeps that value. The
                // [Aerodynamics] PoweredAcceleration key is read through
                // FlightPoweredAcceleration.
                Assert.Equal(new[] { -0.05f, 0.14f, 4.2f, 1.3f, 1f, 13.5f, 5.5f, 12f, 1.5f, 3f, 7.5f },
                    new[] { AttachUp, AttachBack, FeatherSoftnessDegrees, WingScale, GlideDelaySeconds,
                        FlightHorizontalSpeed, WaterLaunchImpulseVelocity, PowerStrokeAcceleration,
                        FlightStaminaPerSecond, ClimbStaminaPerSecond, FlightPoweredAcceleration }.Select(e => e.Value));
                // The rewritten value also reaches the file on disk, and the kept value stays
                // written as it was.
                Assert.All(new[] { "AttachUp = -0.05\n", "WingScale = 1.3\n" }, line => Assert.Contains(line, File.ReadAllText(path)));

                // The second old default of the settings that had two.
                Seed(path, "[Flight]\nWaterLaunchImpulseVelocity = 10\n[Stamina]\nFlightStaminaPerSecond = 1\nClimbStaminaPerSecond = 2\n");
                // These three settings had a second old default, and it maps to the same new value
                // as the first: for example, WaterLaunchImpulseVelocity reads 5.5 from both 7 and
                // 10.
                Assert.Equal(new[] { 5.5f, 1.5f, 3f }, new[] { WaterLaunchImpulseVelocity.Value, FlightStaminaPerSecond.Value, ClimbStaminaPerSecond.Value });

                // Values next to the old defaults stay.
                Seed(path, "[Visual]\nAttachUp = -0.17\n[Flight]\nWaterLaunchImpulseVelocity = 7.25\n[Stamina]\nFlightStaminaPerSecond = 0.75\n");
                // Matching is exact, so -0.17 next to -0.18, 7.25 between 7 and 10, and 0.75
                // between 0.5 and 1 all survive unchanged.
                Assert.Equal(new[] { -0.17f, 7.25f, 0.75f }, new[] { AttachUp.Value, WaterLaunchImpulseVelocity.Value, FlightStaminaPerSecond.Value });
            }
            finally
            {
                // Bind reassigns WingConfig's entries: give the plugin's own back to the other tests.
                WingConfig.Bind(_host.Host.Plugin.Config);
                // The delete runs after rebinding, so WingConfig no longer points at the temp file
                // when it goes.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Overwrites the file and then binds WingConfig to a fresh ConfigFile over it, so the
        /// static entries show whatever migration produced on load.
        /// </summary>
        private static void Seed(string path, string text)
        {
            File.WriteAllText(path, text);
            WingConfig.Bind(new ConfigFile(path));
        }

        [Fact]
        public void GermanShowsGermanNameAndTooltipAndAnUnknownLanguageFallsBackToEnglish()
        {
            // Splitting on "health " leaves parts[1] as the report in German and parts[2] as the
            // report after switching to an unknown language; "hold 0.1" gives the equip time to
            // apply before the first report.
            string[] parts = _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "language German", "stats", "language Klingon", "stats").Split("health ");
            // The German report carries the translated item name, the status with its ready
            // marker, and the quality-1 stamina reduction line.
            Assert.Contains("Hræsvelgrs Flügel quality 1 equipped\neffect SE_Wings_hraesvelgr Hræsvelgrs Vermächtnis [Bereit]\nRückenwind\nAusdauerkosten im Flug: -10%", parts[1]);
            Assert.Contains("Wings of Hraesvelgr quality 1 equipped\neffect SE_Wings_hraesvelgr Legacy of Hraesvelgr [Ready]\nFollowing wind\nFlight stamina cost: -10%", parts[2]);
        }

        [Fact]
        public void EveryLanguageBuildsAFullTableThatJotunnServes()
        {
            // The tokens that src/ uses.
            string[] keys = new[] { "hraesvelgr", "tyr", "nidhogg" }
                .SelectMany(wing => new[] { "item_" + wing + "_wings", "item_" + wing + "_wings_desc", "se_" + wing + "_wings", "se_" + wing + "_wings_desc", "wfg_tooltip_" + wing })
                .Concat(new[] { "se_nidhogg_bound", "se_nidhogg_bound_desc", "msg_nidhogg_requires_ground", "msg_nidhogg_requires_health", "wfg_nidhogg_ability" })
                .Concat(Enumerable.Range(1, 4).Select(tier => "wfg_enemy_tier_" + tier)).ToArray();
            // Reads the private static Translations dictionary by reflection, and its keys are the
            // language names the plugin ships.
            var languages = ((System.Collections.IDictionary)typeof(WingLocalization).GetField("Translations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Keys.Cast<string>().ToList();
            Assert.Equal(36, languages.Count);
            try
            {
                foreach (string language in languages)
                {
                    Dictionary<string, string> table = WingLocalization.For(language);
                    // Switching the game language makes Jotunn serve that language's table, so
                    // each "$key" token must resolve to exactly the string WingLocalization.For
                    // returned.
                    global::Localization.instance.SetLanguage(language);
                    foreach (string key in keys)
                    {
                        // The failure message names both the language and the key that is missing
                        // or blank.
                        Assert.False(string.IsNullOrWhiteSpace(table.GetValueOrDefault(key)), language + " " + key);
                        Assert.Equal(table[key], Jotunn.Managers.LocalizationManager.Instance.TryTranslate("$" + key));
                    }
                    // Every placeholder of the tooltips has its value: none throws.
                    foreach (WingDefinition wing in WingCatalog.All) Assert.NotEmpty(WingTooltipFormatter.Format(wing, 4));
                }
                // The older crimson_tar keys read the tar wings' own strings, not the nidhogg ones.
                Assert.Equal("Crimson Tar Wings", WingLocalization.For("English")["item_crimson_tar_wings"]);
            }
            finally { global::Localization.instance.SetLanguage("English"); }
        }

        [Fact]
        public void WingItemsAreRegisteredAsShoulderItemsWithRecipesAndStatusEffects()
        {
            foreach (WingDefinition wing in WingCatalog.All)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(wing.ItemPrefab);
                Assert.Same(prefab, ZNetScene.instance.GetPrefab(wing.ItemPrefab));
                ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
                // Compared as one tuple: shoulder slot, tokens, weight, armor and durability from
                // the definition, maximum quality 4, repairable, and kept when broken.
                Assert.Equal((ItemDrop.ItemData.ItemType.Shoulder, wing.DisplayNameToken, wing.DescriptionToken, wing.Weight, wing.BaseArmor, wing.ArmorPerLevel, wing.BaseDurability, wing.DurabilityPerLevel, 4, true, false),
                    (shared.m_itemType, shared.m_name, shared.m_description, shared.m_weight, shared.m_armor, shared.m_armorPerLevel, shared.m_maxDurability, shared.m_durabilityPerLevel, shared.m_maxQuality, shared.m_canBeReparied, shared.m_destroyBroken));

                Recipe recipe = Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item.name == wing.ItemPrefab);
                // Tyr is crafted at the forge and the other wings at the workbench; every recipe
                // needs station level 1 and yields one item.
                Assert.Equal((wing == WingCatalog.Tyr ? "forge" : "piece_workbench", 1, 1), (recipe.m_craftingStation.name, recipe.m_minStationLevel, recipe.m_amount));
                // Resources must match the definition's recipe list in order, including the
                // per-level amounts.
                Assert.Equal(wing.Recipe.Select(i => (i.Prefab, i.Amount, i.AmountPerLevel)), recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount, r.m_amountPerLevel)));

                StatusEffect status = shared.m_equipStatusEffect;
                // The status effect's class follows AbilityKind and is named "SE_<kind>Wings".
                Assert.Equal("SE_" + wing.AbilityKind + "Wings", status.GetType().Name);
                Assert.Equal(("SE_Wings_" + wing.Id, wing.StatusNameToken, wing.StatusDescriptionToken, wing.IconAsset), (status.name, status.m_name, status.m_tooltip, status.m_icon.name));
                // The item's only icon is the very sprite object its status effect uses.
                Assert.Same(status.m_icon, Assert.Single(shared.m_icons));
                Assert.Contains(status, ObjectDB.instance.m_StatusEffects);

                // The cape's attach_* children are gone; the wing visual shows, without colliders.
                Transform child = Assert.Single(Enumerable.Range(0, prefab.transform.childCount).Select(prefab.transform.GetChild));
                Assert.Equal(wing.VisualPrefab + "_world", child.name);
                Assert.False(Assert.Single(child.GetComponentsInChildren<Collider>(true)).enabled);
                Assert.True(Assert.Single(child.GetComponentsInChildren<Renderer>(true)).enabled);
            }
            // Nidhogg's bound effect is registered in ObjectDB even though no wing equips it.
            Assert.Contains(ObjectDB.instance.m_StatusEffects, effect => effect.name == "SE_Wings_Nidhogg_Bound");

            // The spawn command gives a quality-1 item, which the stats report lists by prefab and
            // display name.
            Assert.Contains("item TyrWings_Item Wings of Tyr quality 1\n", _host.Run("wfg.wings spawn tyr", "stats"));
        }

        [Fact]
        public void TooltipFollowsQualityAndIconShowsReadyAimingAndCooldown()
        {
            // At quality 1 the Hraesvelgr wave is 7.7 m and stuns only light enemies.
            string first = _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "stats");
            Assert.Contains("Wave radius: 7.7 m\nStuns: light enemies", first);
            // Three upgrades take quality from 1 to the maximum of 4, which gives the top values.
            string top = _host.Run("upgrade", "upgrade", "upgrade", "stats");
            Assert.Contains("Flight stamina cost: -50%", top);
            Assert.Contains("Wave radius: 10.5 m\nStuns: heavy enemies", top);

            // A fresh player makes the Tyr icon sequence start from a clean, off-cooldown state.
            _host.Host.NewPlayer();
            // After 0.3 s of SecondaryAttack the label shows "[...]" while aiming. One second
            // later it shows a countdown of 10, and three seconds after that it shows 7, so the
            // label tracks the remaining seconds.
            string[] icons = _host.Run("wfg.wings equip tyr", "hold 0.1", "hold 0.3 SecondaryAttack", "stats", "hold 1", "stats", "hold 3", "stats").Split("health ");
            Assert.Contains("Warrior of Tyr [...]", icons[1]);
            Assert.Contains("Warrior of Tyr [10]", icons[2]);
            Assert.Contains("Warrior of Tyr [7]", icons[3]);
        }

        [Fact]
        public void FormatGivesEachWingsNumbersForItsClampedQuality()
        {
            // Each case gives fragments separated by '|', and every one of them must appear in the
            // formatted tooltip for that wing and quality.
            foreach ((WingDefinition wing, int quality, string parts) in new[]
            {
                (WingCatalog.Hraesvelgr, 1, "-10%|7.7 m|light enemies"), (WingCatalog.Hraesvelgr, 4, "-50%|10.5 m|heavy enemies"),
                (WingCatalog.Tyr, 1, "Blades: 3|100%"), (WingCatalog.Tyr, 4, "Blades: 6|130%"),
                (WingCatalog.Nidhogg, 1, "Eitr: +25|+10%|5 s|light enemies"), (WingCatalog.Nidhogg, 4, "Eitr: +40|+50%|8 s|heavy enemies"),
            })
                Assert.All(parts.Split('|'), part => Assert.Contains(part, WingTooltipFormatter.Format(wing, quality)));
            // Out of range on either side reads the nearest quality.
            Assert.Equal(WingTooltipFormatter.Format(WingCatalog.Nidhogg, 1), WingTooltipFormatter.Format(WingCatalog.Nidhogg, 0));
            // Quality is clamped to the range 1 to 4, so 0 formats like 1 and 9 formats like 4.
            Assert.Equal(WingTooltipFormatter.Format(WingCatalog.Tyr, 4), WingTooltipFormatter.Format(WingCatalog.Tyr, 9));
        }
    }
}
