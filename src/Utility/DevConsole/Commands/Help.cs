/*
 * Console command that prints help text. With no argument it lists every registered command with
 * its short description. With one argument it prints that command's descriptions, and the console
 * also runs it when another command rejects its arguments.
 */
using UnityEngine;
using System.Linq;

namespace Utility.DevConsole.Commands
{
    public class Help : DeveloperConsole.Command<Help>
    {
        /// <summary>
        /// Unity calls this static method at startup, so the command is in the shared registry
        /// before the console can run it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void AutoRegister()
        {
            DeveloperConsole.Register(new Help());
        }

        public override void Execute(params string[] args)
        {
            if (args == null || args.Length < 1)
            {
                var commands = DeveloperConsole.Commands;
                // Each upper-cased name is padded to the longest name plus four; with only help
                // and test registered the width is 8, giving "HELP    Provides help...".
                var nameLength = commands.Max(c => c.Name.Length) + 4;
                Log(string.Join("\n", commands.Select(c => string.Format("{0}{1}", c.Name.ToUpper().PadRight(nameLength), c.ShortDescription)).ToArray()));
                return;
            }

            var command = DeveloperConsole.FindCommand(args[0]);
            if (command == null)
            {
                Log("This command is not supported by the help utility.\nType \"help\" for the list of supported commands.");
                return;
            }

            // Descriptions that differ only in case are printed once.
            if (command.ShortDescription.Equals(command.Description, System.StringComparison.InvariantCultureIgnoreCase))
            {
                Log(command.ShortDescription);
            }
            else
            {
                LogFormat("{0}\n{1}", command.ShortDescription, command.Description);
            }
        }

        public override bool ValidateArguments(params string[] args)
        {
            // Accepts no arguments or exactly one command name.
            return (args == null) || (args.Length < 2);
        }

        public override string Description
        {
            get { return "HELP [command]\r\n\tcommand - displays help information on that command"; }
        }

        public override string Name
        {
            get { return "help"; }
        }

        public override string ShortDescription
        {
            get { return "Provides help information for registered commands"; }
        }
    }
}
