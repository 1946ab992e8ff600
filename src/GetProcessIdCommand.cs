/*
 * Prints the process id of a running simulated target. When the target reports no process, the
 * command looks for SimTargetExecutor processes it cannot open and throws an explanatory
 * CLIExecutionException for the first one found. Otherwise it reports the target as not running
 * and returns -1.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using System.Diagnostics;

namespace SimTargetManagement.TM
{
    class GetProcessIdCommand : CLICommand
    {
        public override string Name
        {
            get { return "GetProcessId"; }
        }
        public override string Alias
        {
            get { return "gpi"; }
        }
        public override string HelpSummary
        {
            get { return "Gets the process ID of a running target."; }
        }
        public override string Usage
        {
            get { return "GetProcessId nameOrPath"; }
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

        public override int Execute(List<string> unnamedArgs, System.Collections.Generic.Dictionary<string, string> namedArgs, List<string> flags)
        {
            if (unnamedArgs.Count < 2)
            {
                throw new CLIParameterException("Must specify a target.");
            }

            string targetName = unnamedArgs[1];

            SimTarget target = SimTargetManager.GetTarget(targetName);

            if (target == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", targetName);
                return -1;
            }

            // A value of -1 means the target has no running process.
            int processID = target.ProcessId;
            if (processID != -1)
            {
                // Printed as the name as typed followed by the id, for example alpha (PID=4312).
                Console.WriteLine("{0} (PID={1})", targetName, processID);
            }
            else
            {
                // Process names are given without the .exe extension.
                Process[] processes = Process.GetProcessesByName("SimTargetExecutor");

                if (processes.Length > 0)
                {
                    foreach (Process process in processes)
                    {
                        try
                        {
                            // Reading MainModule throws when this process lacks the rights to open
                            // the other one, so the read serves only as an access probe and its
                            // value is discarded.
                            string fileName = process.MainModule.FileName;
                        }
                        catch
                        {
                            // The message names the inaccessible process id, and the first such
                            // process ends the command.
                            throw new CLIExecutionException(
                                string.Format(
                                ("Process id {0} is a running simulation target process, but can't be accessed!" +
                                " Make sure Simulator is launched in the same directory as TM.exe. If Simulator is launched from SDK manager or run as Administrator, TM.exe also need to be run as administrator."),
                                process.Id));
                        }
                    }
                }
                // Reached when no executor process exists or every one of them could be opened.
                Console.WriteLine("Target \"{0}\" is not running.", targetName);
                return -1;
            }

            return 0;
        }
    }
}
