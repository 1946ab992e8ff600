/*
 * Prints the two enablement states and the expiry time of a connected physical device. Device
 * selection works as in the desenable command: with no name exactly one physical target must be
 * connected, and a given name must match a device Name exactly. Each return after
 * TargetManager.Initialize is preceded by TargetManager.Uninitialize. The command returns 0 after
 * printing and -1 on argument or selection errors.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using TargetManagementCore;

namespace SimTargetManagement.TM
{
    class EnablementStatusCommand : CLICommand
    {
        /// <summary>
        /// Holds the device picked in Execute; null means no connected device matched the given
        /// name.
        /// </summary>
        private ITarget _connectedTarget = null;

        public override string Name
        {
            get { return "enablestatus"; }
        }

        public override string Alias
        {
            get { return "es"; }
        }

        public override string HelpSummary
        {
            get { return "Get the enablement status of the device."; }
        }

        public override string Usage
        {
            get { return "enablestatus [targetName]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("TargetName", "The friendly name of the physical target, usually it is the IMEI"));
                return parameters.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            string targetName = string.Empty;
            // Index 0 is not read; a second entry is the optional name and a third is rejected.
            if (unnamedArgs.Count > 2)
            {
                Console.WriteLine("Too many arguments.");
                return -1;
            }

            if (unnamedArgs.Count == 2)
            {
                targetName = unnamedArgs[1];
            }

            TargetManager.Initialize();
            ITarget[] connectedGateways = TargetManager.ListConnectedTargets(TargetManager.TargetType.TargetType_Physical);

            if (connectedGateways.Length == 0)
            {
                Console.WriteLine("No connected physical target, turn on the gateway of the connected target, or connect the target to PC.");
                TargetManager.Uninitialize();
                return -1;
            }

            if (targetName == string.Empty)
            {
                if (connectedGateways.Length == 1)
                {
                    _connectedTarget = connectedGateways[0];
                }
                else
                {
                    Console.WriteLine("More than one Gateway targets connected, must specify one.");
                    TargetManager.Uninitialize();
                    return -1;
                }
            }
            else
            {
                foreach (ITarget target in connectedGateways)
                {
                    if (targetName == target.Name)
                    {
                        _connectedTarget = target;
                        break;
                    }
                }
            }
            if (_connectedTarget == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", targetName);
                TargetManager.Uninitialize();
                return -1;
            }

            // The expiry is read once and printed from its parts instead of through a format
            // string.
            DateTime dt = _connectedTarget.ExpireDate;
            Console.WriteLine("Des eanble is " + _connectedTarget.TepState.ToString());
            Console.WriteLine("Sig enable is " + _connectedTarget.GtesState.ToString());
            // Parts are printed without padding, so a time of five past nine and seven seconds
            // shows as 9:5:7, and the month appears as a number after the weekday name.
            Console.WriteLine("Expire Time: " + dt.DayOfWeek + " " + dt.Month + " " + dt.Day + 
                " " +dt.Hour + ":" + dt.Minute + ":" + dt.Second + 
                " " + dt.Year);
            TargetManager.Uninitialize();
            return 0;
        }
    }
}
