// Stand-in for Jotunn's console command API (modding library): commands made runnable by name from Valheim's Terminal.
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Entities
{
    public abstract partial class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args, Terminal context);
        public virtual List<string> CommandOptionList() => new List<string>();
    }
}

namespace Jotunn.Managers
{
    public partial class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public void AddConsoleCommand(ConsoleCommand cmd) => Terminal.commands[cmd.Name.ToLowerInvariant()] = cmd.Run;
    }
}
