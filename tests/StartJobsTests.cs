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
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    /// <summary>
    /// The plugin's start: settings file, translations, the three wing items and their tooltips.
    /// </summary>
    [Collection("Host")]
    public sealed class StartJobsTests
    {
        private readonly HostFixture _host;
        public StartJobsTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        [Fact]
        public void SettingsFileHoldsEverySettingUnderItsSectionWithDescriptionAndAdminTag()
        {
            // (section, key, description line) of every "Key = value" line of the file.
            var found = new List<(string Section, string Key, string Description)>();
            string[] lines = File.ReadAllLines("BepInEx/config/welreno.wingsoftheforgottengods.cfg");
            string section = null;
            for (int i = 0; i < lines.Length; i++)
                if (lines[i].StartsWith('[')) section = lines[i].Trim('[', ']');
                else if (lines[i].Contains(" = ")) found.Add((section, lines[i].Split(" = ")[0], lines[i - 1]));
            Assert.Equal(new[] { "Input", "Flight", "Stamina", "Animation", "Visual", "Aerodynamics", "Camera", "Combat" }, found.Select(f => f.Section).Distinct());
            Assert.Equal(new[] { "FlightCenterHeight", "FlightCenteringSpeed" }, found.Where(f => f.Section == "Camera").Select(f => f.Key));
            Assert.Contains(("Aerodynamics", "GlideMomentumDecay", "## How slowly excess dive speed fades after returning to free glide."), found);

            var entries = typeof(WingConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Select(field => (ConfigEntry<float>)field.GetValue(null)).ToList();
            Assert.Equal(55, entries.Count);
            foreach (ConfigEntry<float> entry in entries)
            {
                (string Section, string Key, string Description) line = Assert.Single(found, f => f.Description == "## " + entry.Description.Description);
                object[] tags = entry.Description.Tags;
                if (line.Section == "Camera") Assert.Empty(tags);
                else Assert.True(Assert.IsType<ConfigurationManagerAttributes>(Assert.Single(tags)).IsAdminOnly, line.Key);
            }
        }

        [Fact]
        public void MigrationRewritesExactlyTheOldDefaultsAndKeepsOtherValues()
        {
            string path = Path.Combine(Path.GetTempPath(), "wfg-migration-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                // The first old default of every migrated setting, and one custom value.
                Bind(path, "[Visual]\nAttachUp = -0.18\nAttachBack = 0.1\nFeatherSoftnessDegrees = 2.2\nWingScale = 1.3\n" +
                    "[Flight]\nGlideDelaySeconds = 1.25\nFlightHorizontalSpeed = 9\nWaterLaunchImpulseVelocity = 7\nPowerStrokeAcceleration = 34\n" +
                    "[Stamina]\nFlightStaminaPerSecond = 0.5\nClimbStaminaPerSecond = 1\n[Aerodynamics]\nPoweredAcceleration = 2.4\n");
                Assert.Equal(new[] { -0.05f, 0.14f, 4.2f, 1.3f, 1f, 13.5f, 5.5f, 12f, 1.5f, 3f, 7.5f },
                    new[] { WingConfig.AttachUp, WingConfig.AttachBack, WingConfig.FeatherSoftnessDegrees, WingConfig.WingScale, WingConfig.GlideDelaySeconds,
                        WingConfig.FlightHorizontalSpeed, WingConfig.WaterLaunchImpulseVelocity, WingConfig.PowerStrokeAcceleration,
                        WingConfig.FlightStaminaPerSecond, WingConfig.ClimbStaminaPerSecond, WingConfig.FlightPoweredAcceleration }.Select(e => e.Value));
                string written = File.ReadAllText(path);
                Assert.Contains("AttachUp = -0.05\n", written);
                Assert.Contains("WingScale = 1.3\n", written);

                // The second old default of the settings that had two.
                Bind(path, "[Flight]\nWaterLaunchImpulseVelocity = 10\n[Stamina]\nFlightStaminaPerSecond = 1\nClimbStaminaPerSecond = 2\n");
                Assert.Equal(new[] { 5.5f, 1.5f, 3f }, new[] { WingConfig.WaterLaunchImpulseVelocity.Value, WingConfig.FlightStaminaPerSecond.Value, WingConfig.ClimbStaminaPerSecond.Value });

                // Values next to the old defaults stay.
                Bind(path, "[Visual]\nAttachUp = -0.17\n[Flight]\nWaterLaunchImpulseVelocity = 7.25\n[Stamina]\nFlightStaminaPerSecond = 0.75\n");
                Assert.Equal(new[] { -0.17f, 7.25f, 0.75f }, new[] { WingConfig.AttachUp.Value, WingConfig.WaterLaunchImpulseVelocity.Value, WingConfig.FlightStaminaPerSecond.Value });
                Assert.Contains("AttachUp = -0.17\n", File.ReadAllText(path));
            }
            finally
            {
                // Bind reassigns WingConfig's entries: give the plugin's own back to the other tests.
                WingConfig.Bind(_host.Host.Plugin.Config);
                File.Delete(path);
            }
        }

        private static void Bind(string path, string text)
        {
            File.WriteAllText(path, text);
            WingConfig.Bind(new ConfigFile(path));
        }

        [Fact]
        public void GermanShowsGermanNameAndTooltipAndAnUnknownLanguageFallsBackToEnglish()
        {
            string[] parts = _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "language German", "stats", "language Klingon", "stats").Split("health ");
            Assert.Contains("Hræsvelgrs Flügel quality 1 equipped", parts[1]);
            Assert.Contains("Hræsvelgrs Vermächtnis [Bereit]\nRückenwind\nAusdauerkosten im Flug: -10%", parts[1]);
            Assert.Contains("Betäubt: leichte Gegner", parts[1]);
            Assert.Contains("Wings of Hraesvelgr quality 1 equipped", parts[2]);
            Assert.Contains("Legacy of Hraesvelgr [Ready]\nFollowing wind\nFlight stamina cost: -10%", parts[2]);
        }

        [Fact]
        public void EveryLanguageBuildsAFullTableThatJotunnServes()
        {
            string[] keys =
            {
                "item_hraesvelgr_wings", "item_hraesvelgr_wings_desc", "item_tyr_wings", "item_tyr_wings_desc", "item_nidhogg_wings", "item_nidhogg_wings_desc",
                "se_hraesvelgr_wings", "se_hraesvelgr_wings_desc", "se_tyr_wings", "se_tyr_wings_desc", "se_nidhogg_wings", "se_nidhogg_wings_desc",
                "se_nidhogg_bound", "se_nidhogg_bound_desc", "msg_nidhogg_requires_ground", "msg_nidhogg_requires_health",
                "wfg_tooltip_hraesvelgr", "wfg_tooltip_tyr", "wfg_tooltip_nidhogg", "wfg_enemy_tier_1", "wfg_enemy_tier_2", "wfg_enemy_tier_3", "wfg_enemy_tier_4", "wfg_nidhogg_ability",
            };
            var languages = ((System.Collections.IDictionary)typeof(WingLocalization).GetField("Translations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Keys.Cast<string>().ToList();
            Assert.Equal(36, languages.Count);
            try
            {
                foreach (string language in languages)
                {
                    Dictionary<string, string> table = WingLocalization.For(language);
                    global::Localization.instance.SetLanguage(language);
                    foreach (string key in keys)
                    {
                        Assert.False(string.IsNullOrWhiteSpace(table.GetValueOrDefault(key)), language + " " + key);
                        Assert.Equal(table[key], Jotunn.Managers.LocalizationManager.Instance.TryTranslate("$" + key));
                    }
                    // Every placeholder of the tooltips has its value: none throws.
                    foreach (WingDefinition wing in WingCatalog.All) Assert.NotEmpty(WingTooltipFormatter.Format(wing, 4));
                }
            }
            finally { global::Localization.instance.SetLanguage("English"); }
        }

        [Fact]
        public void WingItemsAreRegisteredAsShoulderItemsWithRecipesAndStatusEffects()
        {
            var effects = new Dictionary<WingAbilityKind, Type>
            {
                [WingAbilityKind.Hraesvelgr] = typeof(Abilities.Hraesvelgr.SE_HraesvelgrWings),
                [WingAbilityKind.Tyr] = typeof(Abilities.Tyr.SE_TyrWings),
                [WingAbilityKind.Nidhogg] = typeof(Abilities.Nidhogg.SE_NidhoggWings),
            };
            foreach (WingDefinition wing in WingCatalog.All)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(wing.ItemPrefab);
                Assert.Same(prefab, ZNetScene.instance.GetPrefab(wing.ItemPrefab));
                ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
                Assert.Equal((ItemDrop.ItemData.ItemType.Shoulder, wing.DisplayNameToken, wing.DescriptionToken, wing.Weight, wing.BaseArmor, wing.ArmorPerLevel, wing.BaseDurability, wing.DurabilityPerLevel, 4, true, false),
                    (shared.m_itemType, shared.m_name, shared.m_description, shared.m_weight, shared.m_armor, shared.m_armorPerLevel, shared.m_maxDurability, shared.m_durabilityPerLevel, shared.m_maxQuality, shared.m_canBeReparied, shared.m_destroyBroken));

                Recipe recipe = Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item.name == wing.ItemPrefab);
                Assert.Equal((wing == WingCatalog.Tyr ? "forge" : "piece_workbench", 1, 1), (recipe.m_craftingStation.name, recipe.m_minStationLevel, recipe.m_amount));
                Assert.Equal(wing.Recipe.Select(i => (i.Prefab, i.Amount, i.AmountPerLevel)), recipe.m_resources.Select(r => (r.m_resItem.name, r.m_amount, r.m_amountPerLevel)));

                StatusEffect status = shared.m_equipStatusEffect;
                Assert.IsType(effects[wing.AbilityKind], status);
                Assert.Equal(("SE_Wings_" + wing.Id, wing.StatusNameToken, wing.StatusDescriptionToken, wing.IconAsset), (status.name, status.m_name, status.m_tooltip, status.m_icon.name));
                Assert.Same(status.m_icon, Assert.Single(shared.m_icons));
                Assert.Contains(status, ObjectDB.instance.m_StatusEffects);

                // The cape's attach_* children are gone; the wing visual shows, without colliders.
                Transform child = Assert.Single(Enumerable.Range(0, prefab.transform.childCount).Select(prefab.transform.GetChild));
                Assert.Equal(wing.VisualPrefab + "_world", child.name);
                Assert.All(child.GetComponentsInChildren<Collider>(true), collider => Assert.False(collider.enabled));
                Assert.All(child.GetComponentsInChildren<Renderer>(true), renderer => Assert.True(renderer.enabled));
                Assert.NotEmpty(child.GetComponentsInChildren<Renderer>(true));
            }
            Assert.Contains(ObjectDB.instance.m_StatusEffects, effect => effect.name == "SE_Wings_Nidhogg_Bound");

            Assert.Contains("item TyrWings_Item Wings of Tyr quality 1\n", _host.Run("wfg.wings spawn tyr", "stats"));
            Assert.Contains(_host.Host.Player.GetInventory().GetAllItems(), item => item.m_dropPrefab.name == "TyrWings_Item");
        }

        [Fact]
        public void TooltipFollowsQualityAndIconShowsReadyAimingAndCooldown()
        {
            string first = _host.Run("wfg.wings equip hraesvelgr", "hold 0.1", "stats");
            Assert.Contains("Legacy of Hraesvelgr [Ready]\nFollowing wind\nFlight stamina cost: -10%", first);
            Assert.Contains("Wave radius: 7.7 m\nStuns: light enemies", first);
            string top = _host.Run("upgrade", "upgrade", "upgrade", "stats");
            Assert.Contains("Flight stamina cost: -50%", top);
            Assert.Contains("Wave radius: 10.5 m\nStuns: heavy enemies", top);

            _host.Host.NewPlayer();
            string[] icons = _host.Run("wfg.wings equip tyr", "hold 0.1", "hold 0.3 SecondaryAttack", "stats", "hold 1", "stats", "hold 3", "stats").Split("health ");
            Assert.Contains("Warrior of Tyr [...]", icons[1]);
            Assert.Contains("Warrior of Tyr [10]", icons[2]);
            Assert.Contains("Warrior of Tyr [7]", icons[3]);
        }

        [Fact]
        public void FormatGivesEachWingsNumbersForItsClampedQuality()
        {
            Assert.Equal("<color=orange>Blades of Tyr</color>\nBlades: 3\nBlade power: 100%", WingTooltipFormatter.Format(WingCatalog.Tyr, 1));
            Assert.Equal("<color=orange>Blades of Tyr</color>\nBlades: 6\nBlade power: 130%", WingTooltipFormatter.Format(WingCatalog.Tyr, 4));
            Assert.Contains("Flight stamina cost: -10%\nAerial combat stamina cost: -80%\n\n<color=orange>Hraesvelgr's Wingbeat</color>\nWave radius: 7.7 m\nStuns: light enemies",
                WingTooltipFormatter.Format(WingCatalog.Hraesvelgr, 1));
            Assert.Contains("Flight stamina cost: -50%\nAerial combat stamina cost: -80%\n\n<color=orange>Hraesvelgr's Wingbeat</color>\nWave radius: 10.5 m\nStuns: heavy enemies",
                WingTooltipFormatter.Format(WingCatalog.Hraesvelgr, 4));
            Assert.Contains("Eitr: +25\nLife stealing power: +10%\n\n<color=orange>Tentacles of the Abyss</color>\nMaximum hold: 5 s\nSecurely binds: light enemies",
                WingTooltipFormatter.Format(WingCatalog.Nidhogg, 1));
            Assert.Contains("Eitr: +40\nLife stealing power: +50%\n\n<color=orange>Tentacles of the Abyss</color>\nMaximum hold: 8 s\nSecurely binds: heavy enemies",
                WingTooltipFormatter.Format(WingCatalog.Nidhogg, 4));
            // Out of range on either side reads the nearest quality.
            Assert.Equal(WingTooltipFormatter.Format(WingCatalog.Nidhogg, 1), WingTooltipFormatter.Format(WingCatalog.Nidhogg, 0));
            Assert.Equal(WingTooltipFormatter.Format(WingCatalog.Hraesvelgr, 4), WingTooltipFormatter.Format(WingCatalog.Hraesvelgr, 9));
        }
    }
}
