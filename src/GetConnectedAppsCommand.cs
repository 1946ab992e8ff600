/*
 * Prints, one per line, the strings SimTargetManager.GetSimulatorTargetNames returns for an
 * optional target name. The command returns 0 when that call reports success and -1 otherwise.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    class GetConnectedAppsCommand : CLICommand
    {
        public override string Name
        {
            get { return "GetConnectedApps"; }
        }
        public override string Alias
        {
            get { return "gca"; }
        }
        public override string HelpSummary
        {
            get { return "Gets the process id of Simulator.exe (the UI) that are connected to or will be connecting to the Simtarget."; }
        }
        public override string Usage
        {
            get { return "GetConnectedApps [targetname]"; }
        }
        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("nameOrPath", "The name of the running target, or the path to the folder that contains it."));
                return parameters.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is not read, so at most one name may follow it.
            if (unnamedArgs.Count > 2)
            {
                throw new CLIParameterException("Too many arguments");
            }

            // When no name is given, the empty string is passed on unchanged.
            string targetName = string.Empty;

            if (unnamedArgs.Count == 2)
            {
                targetName = unnamedArgs[1];
            }

            List<string> strs = new List<string>();
            // The list is filled through the ref argument; on a false result nothing is printed
            // and -1 is returned.
            if (SimTargetManager.GetSimulatorTargetNames(ref strs, targetName))
            {
                foreach (string str in strs)
                {
                    Console.WriteLine(str);
                }
                return 0;
            }

            return -1;
        }
    }
}
