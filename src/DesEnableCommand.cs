/*
 * Turns a setting on a connected physical device on or off, prompting for credentials when turning
 * it on. Execute initializes TargetManager and picks the device from the connected physical
 * targets. It then either calls DisableTep, or reads a user name and a masked password and calls
 * EnableTep. Each return after TargetManager.Initialize is preceded by TargetManager.Uninitialize,
 * so the two calls stay paired on every normal exit.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using TargetManagementCore;

namespace SimTargetManagement.TM
{
    class DesEnableCommand : CLICommand
    {
        /// <summary>
        /// Set by the selection step in Execute; it stays null when a given name matches no
        /// connected device, which is then reported.
        /// </summary>
        private ITarget _connectedTarget = null;

        public override string Name
        {
            get { return "desenable"; }
        }

        public override string Alias
        {
            get { return "de"; }
        }

        public override string HelpSummary
        {
            get { return "Enable/Disable developer mode via des server."; }
        }

        public override string Usage
        {
            get { return "desenable [targetName] [-u = userName] [-d], then at prompt enter username and password"; }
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

        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> parameters = new List<CLINamedParameter>();
                parameters.Add(new CLINamedParameter("username", "u", "username of the des server."));
                return parameters.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> flags = new List<CLIFlag>();
                flags.Add(new CLIFlag("disable", "d", "use -d to disable the des enablement."));
                return flags.ToArray();
            }
        }

        /// <summary>
        /// Returns 0 on success and -1 for argument and selection errors; otherwise it returns the
        /// nonzero code from EnableTep.
        /// </summary>
        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            string targetName = string.Empty;
            // The name is optional: index 0 is not read, so two entries mean a name was given and
            // more than two are rejected.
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
            // Only physical targets are listed, and this list alone decides which device, if any,
            // the command acts on.
            ITarget[] connectedGateways = TargetManager.ListConnectedTargets(TargetManager.TargetType.TargetType_Physical);

            if (connectedGateways.Length == 0)
            {
                Console.WriteLine("No connected physical target, turn on the gateway of the connected target, or connect the target to PC.");
                TargetManager.Uninitialize();
                return -1;
            }

            // With no name, a device is chosen only when exactly one is connected; two or more
            // need a name.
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
                // A name must equal a device's Name exactly, letter case included.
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
                return - 1;
            }

            // disable the device
            if (flags.Contains("disable") || flags.Contains("d"))
            {
                // The disable flag is checked before any credentials are asked for, so -d never
                // prompts.
                _connectedTarget.DisableTep();
                Console.WriteLine("Target des disabled.");
                TargetManager.Uninitialize();
                return 0;
            }

            string userName = string.Empty;
            // The long form username wins over u; with neither, the user name is read from the
            // console with its input shown.
            if (namedArgs.ContainsKey("username"))
            {
                userName = namedArgs["username"];
            }
            else if (namedArgs.ContainsKey("u"))
            {
                userName = namedArgs["u"];
            }
            else
            {
                Console.Write("User Name:");
                userName = Console.ReadLine();
            }
            Console.Write("Password:");
            // Keys are read with intercept set, so nothing typed is echoed; a star is written for
            // each character kept.
            ConsoleKeyInfo key = new ConsoleKeyInfo();
            string password = string.Empty;
            while (true)
            {
                key = Console.ReadKey(true);

                // Enter ends input and is not added to the password.
                if (key.Key == ConsoleKey.Enter)
                {
                    break;
                }
                else if (key.Key != ConsoleKey.Backspace)
                {
                    // Any key other than Enter and Backspace adds its KeyChar to the password.
                    password += key.KeyChar;
                    Console.Write("*");
                }
                else if (password.Length > 0)
                {
                    // Backspace takes back the last character and its star.
                    password = password.Substring(0, password.Length - 1);
                    Console.Write("\b \b");
                }
            }
            // Moves to a new line after the stars before further output.
            Console.Write("\n");

            string errorString = string.Empty;
            Console.WriteLine("Enabling the device...");
            // EnableTep reports failure by a nonzero return and fills errorString with text to
            // show.
            int error = _connectedTarget.EnableTep(userName, password, ref errorString);
            if (error != 0)
            {
                Console.WriteLine(errorString + ". Error Code: {0}", error);
            }
            else
            {
                Console.WriteLine("Enablement succeeded.");
            }
            TargetManager.Uninitialize();
            // The EnableTep code becomes the command's exit value, so 0 means the device was
            // enabled.
            return error;
        }
    }
}
