/*
 * Plugin entry point. On load it sets up logging, binds config and registers localization. It also
 * defers item registration until vanilla prefabs are available, registers console commands and
 * applies every Harmony patch in the assembly. Each frame it passes the local player to the flight
 * runtime, syncing first and then ticking with the frame delta. On teardown it removes the prefab
 * hook, clears the flight runtime and unpatches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Reflection;
using UnityEngine;
using Logger = Jotunn.Logger;
using Object = UnityEngine.Object;

namespace WingsOfTheForgottenGods
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    [SynchronizationMode(AdminOnlyStrictness.IfOnServer)]
    internal sealed class WingsOfTheForgottenGodsPlugin : BaseUnityPlugin
    {
        internal const string PluginGuid = "welreno.wingsoftheforgottengods";
        internal const string PluginName = "Wings Of The Forgotten Gods";
        internal const string PluginVersion = "1.1.1";

        private Harmony _harmony;

        void Awake()
        {
            WingsOfTheForgottenGods.Core.ModLog.Init(Logger);
            WingsOfTheForgottenGods.Config.WingConfig.Bind(Config);
            WingsOfTheForgottenGods.Localization.WingLocalization.Register();
            // Items are registered from this event rather than directly. OnDestroy removes the
            // same handler.
            PrefabManager.OnVanillaPrefabsAvailable += WingsOfTheForgottenGods.Items.WingItemRegistry.Register;
            WingsOfTheForgottenGods.Commands.WingCommands.Register();
            _harmony = new Harmony(PluginGuid); _harmony.PatchAll(typeof(WingsOfTheForgottenGodsPlugin).Assembly);
            WingsOfTheForgottenGods.Core.ModLog.Info("Wings Of The Forgotten Gods " + PluginVersion + " loaded. Test command: wfg.spawn.hraesvelgr");
        }

        void Update()
        {
            // The player is passed as it is, including when no local player exists yet.
            Player p = Player.m_localPlayer;
            WingsOfTheForgottenGods.Flight.WingFlightRuntime.Sync(p);
            WingsOfTheForgottenGods.Flight.WingFlightRuntime.FrameTick(p, Time.deltaTime);
        }

        void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= WingsOfTheForgottenGods.Items.WingItemRegistry.Register;
            WingsOfTheForgottenGods.Flight.WingFlightRuntime.Clear();
            // The null-conditional covers a destroy that happens before Awake has created the
            // Harmony instance.
            _harmony?.UnpatchSelf();
        }
    }
}
