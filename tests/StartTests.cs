/*
 * Smoke-tests plugin startup. It checks that the wing items and their recipes exist, that the
 * console commands are registered, and that every declared Harmony Prefix and Postfix is applied.
 * It also checks that the settings file holds 55 entries.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace WingsOfTheForgottenGods.Tests
{
    [Collection("Host")]
    public sealed class StartTests
    {
        private readonly HostFixture _host;
        public StartTests(HostFixture host) { _host = host; _host.Host.NewPlayer(); }

        [Fact]
        public void StartRegistersItemsRecipesCommandsPatchesAndSettings()
        {
            // The crimson tar item is checked by its prefab name alongside the two wing items.
            foreach (string item in new[] { "HraesvelgrWings_Item", "TyrWings_Item", "CrimsonTarWings_Item" })
            {
                Assert.NotNull(ObjectDB.instance.GetItemPrefab(item));
                Assert.Contains(ObjectDB.instance.m_recipes, recipe => recipe.m_item.name == item);
            }
            foreach (string command in new[] { "wfg.wings", "wfg.spawn.hraesvelgr", "wfg.spawn.tyr", "wfg.spawn.nidhogg", "wfg.spawn.crimson", "wfg.unlock.recipes", "wfg.cooldown", "wfg.debug.creatures" })
                Assert.True(Terminal.commands.ContainsKey(command), command);
            // Every [HarmonyPatch] class of the plugin found its target.
            int declared = typeof(Flight.WingFlightRuntime).Assembly.GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                .Sum(type => AccessTools.GetDeclaredMethods(type).Count(method => method.Name == "Prefix" || method.Name == "Postfix"));
            // Counts the prefixes and postfixes owned by the plugin's Harmony id across all
            // patched methods, so equality with the declared count means every patch method
            // attached to a target.
            int patched = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo).Sum(info => info.Prefixes.Concat(info.Postfixes).Count(patch => patch.owner == "welreno.wingsoftheforgottengods"));
            // Pinning 26 makes a patch class that is added or removed show up here.
            Assert.Equal(26, declared);
            Assert.Equal(declared, patched);
            string settings = File.ReadAllText("BepInEx/config/welreno.wingsoftheforgottengods.cfg");
            // The count of "Key = value" lines matches the 55 ConfigEntry fields checked in
            // StartJobsTests.
            Assert.Equal(55, settings.Split('\n').Count(line => line.Contains(" = ")));
        }
    }
}
