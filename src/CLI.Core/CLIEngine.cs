/*
 * Dispatches a command line to one of the registered commands and returns its exit code. Execute
 * first deals with the help words, then sorts every argument into positional words, -name=value
 * pairs and bare -flags. It looks up the command by the first positional word and hands it all
 * three collections. Help and dispatch share FindCommand, which matches Name or Alias without
 * regard to case. Commands must already be in the Commands list when Execute runs, because the
 * list is read on each call.
 */
using System;
using System.Collections.Generic;

namespace CLI.Core
{
    /// <summary>
    /// Splits the command line, finds the command by name or alias and runs it, turning the
    /// CLI exceptions into messages and an exit code of -1.
    /// </summary>
    public class CLIEngine
    {
        private string _programName;
        /// <summary>
        /// The order of this list decides which command wins when two share a name or alias, and it
        /// is also the order of the help listing.
        /// </summary>
        private List<CLICommand> _commands = new List<CLICommand>();

        public CLIEngine(string programName)
        {
            _programName = programName;
        }

        public List<CLICommand> Commands
        {
            get { return _commands; }
        }

        public int Execute(string[] args)
        {
            // No arguments, or "help", "-?" or "-help" in first place, shows help; "help x" shows
            // the help of command x, and any words after x are ignored.
            if (args.Length == 0 || IsHelpWord(args[0]))
            {
                if (args.Length > 1)
                {
                    return PrintCommandHelp(args[1]);
                }
                PrintCommandList();
                return 0;
            }

            List<string> unnamedArgs = new List<string>();
            Dictionary<string, string> namedArgs = new Dictionary<string, string>();
            List<string> flags = new List<string>();
            foreach (string arg in args)
            {
                // A lone "-" has length 1 and so stays a positional word. For "-out=a=b" the first
                // '=' splits it into the name "out" and the value "a=b". "-=x" has its '=' at
                // index 0 and becomes the flag "=x". A repeated name keeps its last value.
                if (arg.StartsWith("-") && arg.Length > 1)
                {
                    int equals = arg.IndexOf('=');
                    if (equals > 0)
                    {
                        namedArgs[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
                    }
                    else
                    {
                        flags.Add(arg.Substring(1));
                    }
                }
                else
                {
                    unnamedArgs.Add(arg);
                }
            }

            // When every argument starts with a dash, unnamedArgs is empty, so the message falls
            // back to naming args[0].
            CLICommand command = unnamedArgs.Count > 0 ? FindCommand(unnamedArgs[0]) : null;
            if (command == null)
            {
                Console.WriteLine("Unknown command \"{0}\". Type \"{1} help\" for the list of commands.", unnamedArgs.Count > 0 ? unnamedArgs[0] : args[0], _programName);
                return -1;
            }

            // A parameter error also prints the usage line, and an execution error prints its
            // whole inner chain. Any other exception prints only its own message. All three paths
            // end in -1.
            try
            {
                return command.Execute(unnamedArgs, namedArgs, flags);
            }
            catch (CLIParameterException e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("Usage: {0} {1}", _programName, command.Usage);
            }
            catch (CLIExecutionException e)
            {
                Console.WriteLine(e.Message);
                for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    Console.WriteLine(inner.Message);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return -1;
        }

        private static bool IsHelpWord(string arg)
        {
            // "help" and "-help" match in any case, but "-?" must match exactly.
            return arg.Equals("help", StringComparison.OrdinalIgnoreCase) || arg == "-?" || arg.Equals("-help", StringComparison.OrdinalIgnoreCase);
        }

        private CLICommand FindCommand(string word)
        {
            foreach (CLICommand command in _commands)
            {
                if (word.Equals(command.Name, StringComparison.OrdinalIgnoreCase) || word.Equals(command.Alias, StringComparison.OrdinalIgnoreCase))
                {
                    return command;
                }
            }
            return null;
        }

        private void PrintCommandList()
        {
            Console.WriteLine("Usage: {0} command [arguments]", _programName);
            Console.WriteLine("Commands:");
            foreach (CLICommand command in _commands)
            {
                // Name is left-aligned in 24 columns and Alias in 8; longer values are not cut but
                // push the summary to the right.
                Console.WriteLine("  {0,-24} {1,-8} {2}", command.Name, command.Alias, command.HelpSummary);
            }
            Console.WriteLine("Type \"{0} help command\" for the help of one command.", _programName);
        }

        private int PrintCommandHelp(string word)
        {
            CLICommand command = FindCommand(word);
            if (command == null)
            {
                Console.WriteLine("Unknown command \"{0}\".", word);
                return -1;
            }

            Console.WriteLine("Usage: {0} {1}", _programName, command.Usage);
            Console.WriteLine("Alias: {0}", command.Alias);
            Console.WriteLine(command.HelpSummary);
            if (command.UnNamedParameters.Length > 0)
            {
                Console.WriteLine("Parameters:");
                foreach (CLIUnnamedParameter parameter in command.UnNamedParameters)
                {
                    Console.WriteLine("  {0}: {1}", parameter.Name, parameter.Description);
                }
            }
            if (command.NamedParameters.Length > 0)
            {
                Console.WriteLine("Named parameters:");
                foreach (CLINamedParameter parameter in command.NamedParameters)
                {
                    Console.WriteLine("  -{0}=value, -{1}=value: {2}", parameter.Name, parameter.Alias, parameter.Description);
                }
            }
            if (command.Flags.Length > 0)
            {
                Console.WriteLine("Flags:");
                foreach (CLIFlag flag in command.Flags)
                {
                    Console.WriteLine("  -{0}, -{1}: {2}", flag.Name, flag.Alias, flag.Description);
                }
            }
            if (!string.IsNullOrEmpty(command.Notes))
            {
                Console.WriteLine("Notes:");
                Console.WriteLine(command.Notes);
            }
            return 0;
        }
    }
}
