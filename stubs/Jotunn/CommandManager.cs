// Stand-in for Jotunn's CommandManager: registers each mod ConsoleCommand into the game's console
// as a Terminal.ConsoleCommand whose action runs the command with the words typed after its name.
// Commands are registered at once and checked again when the game's ObjectDB wakes, in case the
// game's console was rebuilt since.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public partial class CommandManager
    {
        private static CommandManager _instance;
        public static CommandManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommandManager();
                    GameHooks.Install();
                }
                return _instance;
            }
        }

        public readonly List<ConsoleCommand> CustomCommands = new List<ConsoleCommand>();

        public bool AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null || string.IsNullOrWhiteSpace(cmd.Name))
            {
                Logger.LogError("Console command without a name");
                return false;
            }
            if (cmd.Name.Any(char.IsWhiteSpace))
            {
                Logger.LogError($"Console command name '{cmd.Name}' must not contain spaces");
                return false;
            }
            if (CustomCommands.Any(c => c.Name.Equals(cmd.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Logger.LogWarning($"Console command {cmd.Name} was already added");
                return false;
            }
            CustomCommands.Add(cmd);
            Register(cmd);
            return true;
        }

        public void RegisterAll()
        {
            foreach (var cmd in CustomCommands)
            {
                if (Terminal.commands == null || !Terminal.commands.ContainsKey(cmd.Name.ToLowerInvariant())) Register(cmd);
            }
        }

        private static void Register(ConsoleCommand cmd)
        {
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help, args =>
            {
                string[] words = args.Args == null ? Array.Empty<string>() : args.Args.Skip(1).ToArray();
                try
                {
                    cmd.Run(words);
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Console command {cmd.Name} failed: {e}");
                }
            });
        }
    }
}
