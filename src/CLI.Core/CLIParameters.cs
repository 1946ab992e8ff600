namespace CLI.Core
{
    /// <summary>
    /// A positional parameter, described in a command's help.
    /// </summary>
    public class CLIUnnamedParameter
    {
        public CLIUnnamedParameter(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>
    /// A parameter given as -name=value or -alias=value.
    /// </summary>
    public class CLINamedParameter
    {
        public CLINamedParameter(string name, string alias, string description)
        {
            Name = name;
            Alias = alias;
            Description = description;
        }

        public string Name { get; private set; }
        public string Alias { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>
    /// A switch given as -name or -alias.
    /// </summary>
    public class CLIFlag : CLINamedParameter
    {
        public CLIFlag(string name, string alias, string description)
            : base(name, alias, description)
        {
        }
    }
}
