/*
 * Launches the process of a simulated target and can wait until it reports full initialization.
 * Execute resolves the target and reads the wait flag, a timeout and an argument string. It then
 * calls Start and, with the wait flag, WaitForInitializationToComplete using what is left of the
 * same timeout. Bad input surfaces as CLIParameterException before anything starts, a start
 * failure as CLIExecutionException, and an initialization timeout as exit value 1.
 */
namespace SimTargetManagement.TM
{
    using System;
    using System.Collections.Generic;
    using CLI.Core;
    using System.Threading;
    using SimTargetManagement.Core;
    class StartCommand : CLICommand
    {
        public override string Name
        {
            get { return "start"; }
        }

        public override string Alias
        {
            get { return "s"; }
        }

        public override string HelpSummary
        {
            get { return "Starts execution of the specified target."; }
        }

        public override string Usage
        {
            get { return "start nameOrPath [-w] [-t=timeout] [-args=\"...\"]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("nameOrPath", "The name of the target to start, or the path to the folder that contains it."));
                return args.ToArray();
            }
        }

        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> args = new List<CLINamedParameter>();
                args.Add(new CLINamedParameter("timeout", "t", "If the target does not start within this number of milliseconds, it is considered a failure. Default is 10,000 (10 seconds)."));
                args.Add(new CLINamedParameter("args", "a", "A string of arguments sent to the app."));
                return args.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> args = new List<CLIFlag>();
                args.Add(new CLIFlag("wait", "w", "Optional: Waits until Brew is fully initialized before exiting."));
                return args.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 1 holds the target name or path; index 0 is not read.
            if (unnamedArgs.Count < 2)
            {
                throw new CLIParameterException("Must specify a target.");
            }
            String strTarget = unnamedArgs[1];

            SimTarget target = SimTargetManager.GetTarget(strTarget);

            if (target == null)
            {
                throw new CLIParameterException(string.Format("Target \"{0}\" does not exist.", strTarget));
            }

            bool bWait = false;
            if (flags.Contains("wait") || flags.Contains("w"))
            {
                bWait = true;
            }

            // The default is 30000 ms when neither "timeout" nor its alias "t" is given, and the
            // long name is checked first.
            int nTimeout = 30000;
            if (namedArgs.ContainsKey("timeout"))
            {
                try
                {
                    nTimeout = Int32.Parse(namedArgs["timeout"]);
                }
                catch (FormatException ex)
                {
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["timeout"]), ex);
                }
            }
            else if (namedArgs.ContainsKey("t"))
            {
                try
                {
                    nTimeout = Int32.Parse(namedArgs["t"]);
                }
                catch (FormatException ex)
                {
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["t"]), ex);
                }

            }

            //if any other args remain, pass them on to the brew program
            string strTargetArgs = "-r ";

            // The user's arguments are appended after the fixed "-r " prefix: -args="x y" yields
            // "-r x y", and no arguments yield "-r ". "args" is checked before "a".
            if (namedArgs.ContainsKey("args"))
            {
                strTargetArgs += namedArgs["args"];
            }
            else if (namedArgs.ContainsKey("a"))
            {
                strTargetArgs += namedArgs["a"];
            }

            bool bResult = false;
            try
            {
                DateTime startTime = DateTime.Now;

                bResult = target.Start(nTimeout, strTargetArgs);
                // Taken right after Start returns and before the result check, so the printed time
                // covers the whole Start call.
                DateTime processStartTime = DateTime.Now;
                if (bResult == false)
                {
                    // The catch below catches this exception and rethrows it wrapped, so callers
                    // see "Unable to start target." with this message as the inner exception.
                    throw new CLIExecutionException("Unable to start target within timeout period.");
                }

                int processStartMs = (int)processStartTime.Subtract(startTime).TotalMilliseconds;
                System.Console.WriteLine("Target process started ({0} ms)", processStartMs);

                if (bWait)
                {
                    DateTime waitStartTime = DateTime.Now;
                    // Start and the wait share one budget: with the default 30000 ms and a start
                    // that took 4200 ms, the wait gets 25800 ms.
                    if (target.WaitForInitializationToComplete(nTimeout - processStartMs))
                    {
                        DateTime finishTime = DateTime.Now;
                        int ms = (int)finishTime.Subtract(waitStartTime).TotalMilliseconds;

                        System.Console.WriteLine("Target fully initialized ({0} ms)", ms);

                    }
                    else
                    {
                        // An initialization timeout is not an exception; it returns 1 and points
                        // the user to the wait command.
                        System.Console.WriteLine("Target not initialized, timed out. need to use tm w targetname to wait longer.");
                        return 1;
                    }

                }

            }
            catch (Exception ex)
            {
                // Wraps any exception from the start sequence, including the CLIExecutionException
                // thrown above.
                throw new CLIExecutionException("Unable to start target.", ex);
            }
            return 0;

        }

        private void TargetStatusUpdatedHandler(object sender, SimTargetManagement.Core.TargetStatusEventArgs eventArgs)
        {
            // is the target stopped?
            if (eventArgs.Status == TargetStatus.Stopped)
            {
                // then exit
                _exit = true;
            }
        }

        private bool _exit = false;
    }
}
