/*
 * Ends every running process named ConnectionMonitor and then every process named
 * BrewMPBTILServer, printing the ID of each one killed. Processes are found by image name through
 * System.Diagnostics.Process, and no target lookup is involved. Arguments are ignored, and the
 * method returns 0 once both loops finish.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using System.Net.Sockets;
using System.Diagnostics;

namespace SimTargetManagement.TM
{
    class KillConnectionMonitorCommand : CLICommand
    {
        public override string Name
        {
            get { return "KillConnectionMonitor"; }
        }

        public override string Alias
        {
            get { return "kcm"; }
        }

        public override string HelpSummary
        {
            get { return "Terminates the ConnectionMonitor process."; }
        }

        public override string Notes
        {
            get { return "Close TargetManager and all Target-2 tools before running this command or undesirable behavior will result."; }
        }

        public override string Usage
        {
            get { return "KillConnectionMonitor"; }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // kill processes called ConnectionMonitor
            Process[] ConMonProcList = Process.GetProcessesByName("ConnectionMonitor");
            // Only the ConnectionMonitor group reports an empty result; if no BrewMPBTILServer is
            // running, nothing is printed for it.
            if (ConMonProcList.Length == 0)
            {
                Console.WriteLine("ConnectionMonitor is not running.");
            }
            else
            {
                foreach (Process connectionMonProc in ConMonProcList)
                {
                    // The Id is read before Kill so it can still be printed after the process has
                    // ended.
                    int processID = connectionMonProc.Id;
                    connectionMonProc.Kill();
                    // WaitForExit has no timeout, so the command blocks until the process is gone
                    // and prints its message only after termination.
                    connectionMonProc.WaitForExit();
                    Console.WriteLine("Killed ConnectionMonitor (process ID " + processID + ")");
                }
            }

            // kill processes called BrewMPBTILServer
            Process[] BTILProcList = Process.GetProcessesByName("BrewMPBTILServer");
            foreach (Process BTILProc in BTILProcList)
            {
                int processIDBTIL = BTILProc.Id;
                BTILProc.Kill();
                // Same kill, wait and report sequence as the first loop, applied to each
                // BrewMPBTILServer process in turn.
                BTILProc.WaitForExit();
                Console.WriteLine("Killed BrewMPBTILServer (process ID " + processIDBTIL + ")");
            }

            return 0;
        }

    }
}
