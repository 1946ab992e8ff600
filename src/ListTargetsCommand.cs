using System;
using System.Collections.Generic;
using System.Text;
using CLI.Core;
using TargetManagementCore;
using SimTargetManagement.Core;
using System.Diagnostics;
using System.Linq;



namespace SimTargetManagement.TM
{
	class ListTargetsCommand : CLICommand
	{
		public override string Name
		{
			get{ return "ListTargets"; }
		}

		public override string Alias
		{
			get{return "lt";}
		}

		public override string HelpSummary
		{
			get{ return "Lists targets known to the system"; }
		}

		public override string Usage
		{
            get { return "ListTargets [-s][-p][-c][-nh]"; }
		}

		public override CLIFlag[] Flags
		{
			get
			{
				List<CLIFlag> flags = new List<CLIFlag>();

				flags.Add
				(
					new CLIFlag
					(
						"Sim",
						"s",
						"List only simulation targets."
					)
				);

                flags.Add
                (
                    new CLIFlag
                    (
                        "Physical",
                        "p",
                        "List only physical targets."
                    )
                );

                flags.Add
                (
                    new CLIFlag
                    (
                        "Connectable",
                        "c",
                        "List only connectable targets."
                    )
                );

                flags.Add
                (
                    new CLIFlag
                    (
                        "NoHeaders",
                        "nh",
                        "List only the target names, not the descriptive headers."
                    )
                );

				return flags.ToArray();
			}
		}

		public override string Notes
		{
			get
			{
				StringBuilder notesBuilder = new StringBuilder();

				notesBuilder.AppendLine("\"ListTargets\"       : Lists all targets");
				notesBuilder.AppendLine("\"ListTargets -s\"    : Lists only simulation targets");
				notesBuilder.AppendLine("\"ListTargets -p\"    : Lists only physical targets");
				notesBuilder.AppendLine("\"ListTargets -s -c\" : Lists only running simulation targets");
                notesBuilder.AppendLine("\"ListTargets -p -c\" : Lists only connected physical devices");
                notesBuilder.Append("\"ListTargets -nh\"   : Lists all targets without category headers");

				return notesBuilder.ToString();
			}
		}


        /// <summary>
        /// With no flags both sim and physical targets are listed with headers; -s and -p each
        /// switch the other kind off, so -s -p lists nothing.
        /// </summary>
        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            bool doPhysical     = true;
            bool doSimulation   = true;

            if(  flags.Contains("s") || flags.Contains("Sim") )
            {
                doPhysical = false;
            }

            if(  flags.Contains("p") || flags.Contains("Physical") )
            {
                doSimulation = false;
            }

            bool connectableOnly = false;
            if (flags.Contains("c") || flags.Contains("Connectable"))
            {
                connectableOnly = true;
            }

            // Headers appear only when both kinds are listed, and -nh suppresses them even then.
            bool bShowHeaders = doPhysical && doSimulation;
            if (flags.Contains("nh") || flags.Contains("NoHeaders"))
            {
                bShowHeaders = false;
            }


            if (doSimulation)
            {
                SimTarget[] simTargets = SimTargetManager.GetTargets();
                if (simTargets.Length > 0)
                {
                    if (connectableOnly)
                    {
                        // It will be annoying to see an empty category when we're only listing connectable targets, which often won't have the sim running
                        bool hasRunningTargets = false;
                        foreach (SimTarget target in simTargets)
                        {
                            // A ProcessId of -1 marks a target whose simulator is not running.
                            if (target.ProcessId != -1)
                            {
                                hasRunningTargets = true;
                                break;
                            }
                        }

                        if(bShowHeaders && hasRunningTargets )
                        {
                            System.Console.WriteLine("Simulation Targets:");
                        }
                    }
                    else if(bShowHeaders)
                    {
                        System.Console.WriteLine("Simulation Targets:");
                    }

                    // The process snapshot is taken once, before the loop, and compared later
                    // against the PIDs of known targets.
                    Process[] SimExecutorProcesses = Process.GetProcessesByName("SimTargetExecutor");

                    List<int> foundRunningPIDs = new List<int>();

                    // list out targets with process IDs
                    foreach (SimTarget target in simTargets)
                    {
                        int PID = target.ProcessId;
                        if (connectableOnly)
                        {
                            if (PID != -1)
                            {
                                System.Console.WriteLine("{0} (PID={1})",target.Name, PID);
                                foundRunningPIDs.Add(PID);
                            }
                        }
                        else
                        {
                            // Without -c every target is listed by name alone, running or not, and
                            // no PID check is done.
                            System.Console.WriteLine(target.Name);
                        }
                    }

                    // Some running instances of the simulator may be located in targets directories that don't belong to the current Simulator install.
                    // This is likely to occur when installing an SDK that has the Simulator, but the Simulator also happens to be running in some other locally installed SDK.
                    // We don't want to terminate/delete instances of the simulator that belong to other directories
                    // So if we found an instance of SimTargetExecutor running that isn't accounted for, we throw an exception signaling a problem with the installation
                    // In order to prevent the  issue, ensure that the Simulator is launched only from the directory that TM resides in.
                    if (connectableOnly && (SimExecutorProcesses.Length > foundRunningPIDs.Count))
                    {
                        foreach (Process process in SimExecutorProcesses)
                        {
                            if (!foundRunningPIDs.Contains(process.Id))
                            {
                                // Note: There may be other scenarios where this problem presents itself (i.e., SDK Manager has launched a Simulator as Administrator and
                                //       TM.exe is run as non-admin, etc...), but the case with multiple installed SDKs is most likely.
                                throw new CLIExecutionException( string.Format (
@"Process id {0} is a running simulation target process, 
but can't be accessed! Make sure Simulator is launched in the same directory as TM.exe. 
If Simulator is launched from SDK manager or run as Administrator, TM.exe also needs to be run as administrator.", process.Id) );
                            }
                        }
                    }
                }
            }

		    // List physical targets
            if (doPhysical)
            {
				// TargetManager must be initialized before listing and is uninitialized
				// afterwards; an exception while listing skips Uninitialize.
				TargetManager.Initialize();
                ITarget[] targets;

                if (connectableOnly)
                {
                    targets = TargetManager.ListConnectedTargets(TargetManager.TargetType.Physical);
                }
                else
                {
                    targets = TargetManager.ListTargets(TargetManager.TargetType.Physical);
                }

                if (targets.Length > 0)
                {
                    if (bShowHeaders)
                    {
                        System.Console.WriteLine();
                        System.Console.WriteLine("Physical Targets:");
                    }

                    foreach (ITarget target in targets)
                    {
                        System.Console.WriteLine(target.UniqueId);
                    }
                }

                TargetManager.Uninitialize();
            }

            return 0;
        }
    }
}
