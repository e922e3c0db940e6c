/*
 * Console command wfg.wings. The first argument selects the action, defaulting to spawn. status
 * reports the local player's flight state, and unlock and cooldown hand off to WingCommandActions.
 * spawn and equip look up a wing by the second argument, defaulting to hraesvelgr. An unknown
 * action or wing prints the help text.
 */
using System.Collections.Generic;
using WingsOfTheForgottenGods.Abilities.Nidhogg;
using WingsOfTheForgottenGods.Abilities.Tyr;
using WingsOfTheForgottenGods.Flight;
using WingsOfTheForgottenGods.Items;

namespace WingsOfTheForgottenGods.Commands;

internal sealed class WingsCommand : Jotunn.Entities.ConsoleCommand
{
    public override string Name => "wfg.wings";
    public override string Help => "wfg.wings <spawn|equip> <hraesvelgr|tyr|nidhogg> | unlock | cooldown <on|off> | status";

    /// <summary>
    /// Fixed argument suggestions offered for the command.
    /// </summary>
    public override List<string> CommandOptionList()
    {
        return new List<string>
        {
            "spawn hraesvelgr",
            "spawn tyr",
            "spawn nidhogg",
            "equip hraesvelgr",
            "equip tyr",
            "equip nidhogg",
            "unlock",
            "cooldown on",
            "cooldown off",
            "status"
        };
    }

    public override void Run(string[] args, Terminal context)
    {
        string action = args.Length > 0 ? args[0].ToLowerInvariant() : "spawn";
        if (action == "status")
        {
            Player player = Player.m_localPlayer;
            // Prints a message instead of a status when there is no local player.
            context?.AddString(player != null ? "wfg.wings: " + WingFlightRuntime.Describe(player) : "wfg.wings: нет локального игрока");
            return;
        }

        if (action == "unlock")
        {
            WingCommandActions.UnlockAllRecipes(Name, context);
            return;
        }

        if (action == "cooldown")
        {
            // A missing mode argument is passed on as an empty string.
            WingCommandActions.SetCooldownMode(args.Length > 1 ? args[1] : string.Empty, Name + " cooldown", context);
            return;
        }

        // Only spawn and equip reach the wing lookup; any other word prints the help text.
        if (action != "spawn" && action != "equip")
        {
            context?.AddString(Help);
            return;
        }

        WingDefinition? definition = WingCommandActions.FindDefinition(args.Length > 1 ? args[1] : "hraesvelgr");
        if (definition == null)
        {
            context?.AddString(Help);
            return;
        }

        // Spawn and equip share one path; only equip differs.
        WingCommandActions.Spawn(definition, equip: action == "equip", Name, context);
    }
}
