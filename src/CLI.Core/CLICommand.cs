using System.Collections.Generic;

namespace CLI.Core
{
    /// <summary>
    /// One command of a command-line program. The engine finds it by Name or Alias and hands it
    /// the split arguments; unnamedArgs[0] is the command word as typed.
    /// </summary>
    public abstract class CLICommand
    {
        public abstract string Name { get; }
        public abstract string Alias { get; }
        public abstract string HelpSummary { get; }
        public abstract string Usage { get; }

        public virtual string Notes
        {
            get { return string.Empty; }
        }

        public virtual CLIUnnamedParameter[] UnNamedParameters
        {
            get { return new CLIUnnamedParameter[0]; }
        }

        public virtual CLINamedParameter[] NamedParameters
        {
            get { return new CLINamedParameter[0]; }
        }

        public virtual CLIFlag[] Flags
        {
            get { return new CLIFlag[0]; }
        }

        public abstract int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags);
    }
}
