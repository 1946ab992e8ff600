/*
 * Reports whether an applet or a program is running on a running simulated target, and can block
 * until it ends. Execute connects to the target, parses the id as decimal or hexadecimal and
 * checks the applet or program state. With the wait flag it then waits for the applet or program
 * to stop. Programs are waited for by polling every 500 ms, and applets by a ManualResetEvent that
 * AppletStoppedEvent sets when the target reports a Stopped update for the watched id. Each return
 * after ConnectToRunningTarget is preceded by Disconnect.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using System.Threading;

namespace SimTargetManagement.TM
{
    class GetAppStatusCommand : CLICommand
    {
        /// <summary>
        /// Id of the applet being waited for; it is written in Execute before the handler is
        /// attached and read by AppletStoppedEvent.
        /// </summary>
        int _runningClsid;
        /// <summary>
        /// Starts unsignaled; AppletStoppedEvent sets it and Execute waits on it, and as a
        /// manual-reset event it stays set once signaled.
        /// </summary>
        EventWaitHandle _waitHandle = new ManualResetEvent(false);

        public override string Name
        {
            get { return "GetAppStatus"; }
        }
        public override string Alias
        {
            get { return "gas"; }
        }
        public override string HelpSummary
        {
            get { return "Gets the status of an Applet or Program on target."; }
        }
        public override string Usage
        {
            get { return "AppStatus TargetNameOrPath CLSID|ProgramHandle [-p] [-args=\"...\"]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name of a running target to start an app, or the path to the folder that contains the target."));
                parameters.Add(new CLIUnnamedParameter("CLSID|ProgramHandle", "CLSID of the Applet or program handle of the running program to get status."));
                return parameters.ToArray();
            }
        }

        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> parameters = new List<CLINamedParameter>();
                return parameters.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> flags = new List<CLIFlag>();
                flags.Add(new CLIFlag("Program", "p", "When present, ProgramHandle is used to get the status of the program."));
                flags.Add(new CLIFlag("Wait", "w", "When present, the sa command won't return until the applet or program exits"));
                return flags.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is not read; the target is at index 1 and the id at index 2.
            if (unnamedArgs.Count < 3)
            {
                throw new CLIParameterException("TargetNameOrPath, and CLSID or ProgramHandle must be specified");
            }

            SimTarget target = SimTargetManager.GetTarget(unnamedArgs[1]);

            if (target == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
                return -1;
            }

            // A ProcessId of -1 marks a target that is not running, so there is nothing to connect
            // to.
            if (target.ProcessId == -1)
            {
                Console.WriteLine("The target \"{0}\" is not running.", unnamedArgs[1]);
                return -1;
            }
            target.ConnectToRunningTarget(10000);

            string id = unnamedArgs[2];
            uint clsid = 0;
            // Any 0x or 0X in the id selects base 16, otherwise base 10: 0x1F gives 31 and 42
            // gives 42, since Convert.ToUInt32 with base 16 accepts the 0x prefix.
            int conversionBase = id.ToUpper().Contains("0X") ? 16 : 10;
            try
            {
                // Non-numeric text, a negative number or a value above uint.MaxValue throws here
                // and lands in the catch.
                clsid = Convert.ToUInt32(id, conversionBase);
            }
            catch
            {
                Console.WriteLine("clsid/programhandle is not an integer string");
                target.Disconnect(10000);
                // A parse failure and a not-running result return 1, unlike the -1 used for a
                // missing or stopped target.
                return 1;
            }
            if (flags.Contains("Program") || flags.Contains("p"))
            {
                // The program check takes the id as uint, while the applet check below casts it to
                // int, so 0x80000000 reaches IsAppletRunning as -2147483648.
                if (!target.IsProgramRunning(clsid))
                {
                    Console.WriteLine("Program \"{0}\" is not running.", id);
                    target.Disconnect(10000);
                    return 1;
                }
                else
                {
                    Console.WriteLine("Program \"{0}\" is running.", id);
                }
            }
            else
            {
                if (!target.IsAppletRunning((int)clsid))
                {
                    Console.WriteLine("Applet {0} is not running.", id);
                    target.Disconnect(10000);
                    return 1;
                }
                else
                {
                    Console.WriteLine("Applet {0} is running.", id);
                }
            }

            if (flags.Contains("w") || flags.Contains("Wait"))
            {
                // The same 500 ms serves as the first pause and as the interval of each program
                // poll.
                int sleepTimeMS = 500;

                Thread.Sleep(sleepTimeMS); // sleep to make sure the applet is actually running

                if (flags.Contains("Program") || flags.Contains("p"))
                {
                    Console.Write("Waiting for Program to end..."); 
                    // A dot is printed after each 500 ms poll until IsProgramRunning turns false;
                    // there is no time limit.
                    while (target.IsProgramRunning(clsid))
                    {
                        Thread.Sleep(sleepTimeMS);
                        Console.Write(".");
                    }
                }
                else
                {
                    // The watched id is set and the handler attached before the running check, so
                    // a stop reported after the check still reaches it.
                    _runningClsid = (int)clsid;
                    target.PluginPropertyUpdateReceived += new PluginPropertyUpdateEventHandler(AppletStoppedEvent);
                    Console.Write("Waiting for Applet to end...");
                    if (target.IsAppletRunning((int)clsid))
                    {
                        // WaitOne has no timeout, so it returns only after AppletStoppedEvent sets
                        // the handle; when the applet has already stopped by this check, the wait
                        // is skipped.
                        _waitHandle.WaitOne();
                    }
                    
                    // Detached once the wait ends, so later updates no longer reach this command.
                    target.PluginPropertyUpdateReceived -= new PluginPropertyUpdateEventHandler(AppletStoppedEvent);
                }
                Console.WriteLine("done.");
            }

            target.Disconnect(10000);

            return 0;
        }

        /// <summary>
        /// Signals the wait only for an update whose ProxyID equals the watched id and whose Field
        /// is Stopped; all other updates are ignored.
        /// </summary>
        private void AppletStoppedEvent(object sender, PluginPropertyChangedEventArgs eventArgs)
        {
            if (_runningClsid == eventArgs.ProxyID && eventArgs.Field == "Stopped")
            {
                _waitHandle.Set();
            }
        }
    }
}
