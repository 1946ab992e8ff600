/*
 * Blocks until a simulated target reports full initialization or a timeout runs out. Execute
 * resolves the target from index 1 and reads "timeout" or its alias "t", with a 30000 ms default.
 * It then calls WaitForInitializationToComplete and prints how long the wait took. It returns 0 on
 * success and -1 on timeout, and any exception thrown by the wait is wrapped in
 * CLIExecutionException.
 */
namespace SimTargetManagement.TM
{
    using System;
    using System.Collections.Generic;
    using CLI.Core;
    using SimTargetManagement.Core;

    class WaitCommand : CLICommand
    {
        public override string Name
        {
            get { return "wait"; }
        }

        public override string Alias
        {
            get { return "w"; }
        }

        public override string HelpSummary
        {
            get { return "Causes TM.exe to wait until the target has completely initialized."; }
        }

        public override string Usage
        {
            get { return "w TargetNameOrPath [-t=XXX]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name of the target to wait on, or the path to the folder that contains it."));
                return args.ToArray();
            }
        }

        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> args = new List<CLINamedParameter>();
                args.Add(new CLINamedParameter("timeout", "t", "The number of millisecond to wait before returning failure."));
                return args.ToArray();
            }
        }

        public override int Execute(List<string> unnamedParameters, Dictionary<string, string> namedParameters, List<string> flags)
        {
            // Fewer than two entries means no target was named; index 0 is not read.
            if (unnamedParameters.Count < 2)
            {
                throw new CLIParameterException("Must specify a target.");
            }
            string strTarget = unnamedParameters[1];

            SimTarget target = SimTargetManager.GetTarget(strTarget);


            // A missing target is a parameter error here, thrown before the try so it is not
            // rewrapped below.
            if (target == null)
            {
                throw new CLIParameterException(string.Format("Target \"{0}\" does not exist.", strTarget));
            }

            int nTimeout = 30000;
            // The long name is checked first; "t" is read only when "timeout" is absent.
            if (namedParameters.ContainsKey("timeout"))
            {
                try
                {
                    // An out-of-range number raises OverflowException, which is not caught here
                    // nor below; the engine prints its message.
                    nTimeout = Int32.Parse(namedParameters["timeout"]);
                }
                catch (FormatException ex)
                {
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedParameters["timeout"]), ex);
                }
            }
            else if (namedParameters.ContainsKey("t"))
            {
                try
                {
                    nTimeout = Int32.Parse(namedParameters["t"]);
                }
                catch (FormatException ex)
                {
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedParameters["t"]), ex);
                }

            }

            try
            {
                DateTime startTime = DateTime.Now;

                // A false result is a timeout, reported with the limit used and exit value -1; no
                // exception is raised.
                if (!target.WaitForInitializationToComplete(nTimeout))
                {
                    System.Console.WriteLine("Target failed to initialize within {0} ms", nTimeout);
                    return -1;
                }


                DateTime finishTime = DateTime.Now;
                // The elapsed time is measured around the wait call alone, from just before it to
                // just after it returns true.
                int ms = (int)finishTime.Subtract(startTime).TotalMilliseconds;

                System.Console.WriteLine("Target fully initialized ({0} ms)", ms);


            }
            catch (Exception ex)
            {
                // Any exception from the wait is wrapped with this message, and the inner
                // exception keeps the cause.
                throw new CLIExecutionException("Unable to connect to target.", ex);
            }
            return 0;

        }
    }
}
