using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    /// <summary>
    /// Implements SetTargetsDirectory. It stores the given path in
    /// SimTargetManager.Settings.TargetsRepositoryPath and saves the settings. Targets already in
    /// the old directory are not moved. A missing argument raises CLIParameterException, and any
    /// exception from assigning or saving is wrapped in CLIExecutionException.
    /// </summary>
    class SetTargetsDirectoryCommand : CLICommand
    {
        public override string Name
        {
            get { return "SetTargetsDirectory"; }
        }

        public override string Alias
        {
            get { return "std"; }
        }

        public override string HelpSummary
        {
            get { return "This command modifies the directory location for targets. Note that targets in the current directory will have to be manually moved to the new directory if you wish to continue using them."; }
        }

        public override string Usage
        {
            get { return "SetTargetsDirectory TargetsDirectoryPath"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parms = new List<CLIUnnamedParameter>();

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "TargetsDirectoryPath",
                        "The absolute path of a directory that needs to be set as the targets directory."
                    )
                );

                return parms.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is the command word, so the path must be at index 1.
            if (unnamedArgs.Count < 2)
            {
                throw new CLIParameterException("Must specify a path for setting the targets directory.");
            }

            try
            {
                Settings settings = SimTargetManager.Settings;
                // The string is stored as given; this method does no check that the path exists or
                // is absolute.
                settings.TargetsRepositoryPath = unnamedArgs[1];
                // Save persists the changed settings object that Program.Main loaded at startup.
                settings.Save();
            }
            catch (Exception ex)
            {
                throw new CLIExecutionException("Unable to set the targets directory.", ex);
            }

            // Reached only when both the assignment and Save completed without throwing.
            Console.WriteLine("The targets directory has been successfully set to \"{0}\"", unnamedArgs[1]);
            return 0;
        }
    }
}
