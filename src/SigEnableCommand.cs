/*
 * Switches developer mode on a connected physical target on or off with a test sig file. Execute
 * picks one target from those TargetManager lists as connected: the only one, or the one whose
 * name matches the argument. It stores that target in _connectedTarget, then either calls
 * DisableGtes or passes the sig file path to EnableGtes. TargetManager.Initialize must run before
 * the target list is read, and each return after it calls Uninitialize first.
 */
namespace SimTargetManagement.TM
{
    using System;
    using System.Collections.Generic;
    using CLI.Core;
    using System.IO;
    using ProfileManagement.Core;
    using TargetManagementCore;

    class SigEnableCommand : CLICommand
    {

        public override string Name
        {
            get { return "sigenable"; }
        }

        public override string Alias
        {
            get { return "se"; }
        }

        public override string HelpSummary
        {
            get { return "enable developer mode using a test sig file. or use -d to disable sig enable."; }
        }

        public override string Usage
        {
            get { return "sigenable TargetName [-d] [-p=sigfilePath]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("TargetName", "the friendly name of the connected physical target."));
                return args.ToArray();
            }
        }

        public override CLINamedParameter[] NamedParameters
        {
            get {
                List<CLINamedParameter> args = new List<CLINamedParameter>();
                args.Add(new CLINamedParameter("path", "p", "path point to the test sig file."));                
                return args.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> args = new List<CLIFlag>();
                args.Add(new CLIFlag("disable", "d", "use -d to disable the sig enablement."));
                return args.ToArray();
            }
        }

        /// <summary>
        /// Set by Execute from the connected target list; if it is null after the name search, no
        /// target matched the given name.
        /// </summary>
        private TargetManagementCore.ITarget _connectedTarget;

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            string strSigfile = string.Empty;
            string strTargetName = string.Empty;

            // Index 0 is not read here and index 1, when present, is the target name, so at most
            // two entries are accepted. A third is rejected before TargetManager is touched.
            if (unnamedArgs.Count > 2)
            {
                Console.WriteLine("Too many arguments.");
                return -1;
            }

            if (unnamedArgs.Count == 2)
            {
                strTargetName = unnamedArgs[1];
            }

            TargetManagementCore.TargetManager.Initialize();
            ITarget[] connectedTargets = TargetManagementCore.TargetManager.ListConnectedTargets(TargetManagementCore.TargetManager.TargetType.WindowsMobile);
            if (connectedTargets.Length == 0)
            {
                Console.WriteLine("No connected physical target, turn on the gateway of the connected target, or connect the target to PC.");
                TargetManagementCore.TargetManager.Uninitialize();
                return -1;
            }

            // With no name given, a target is chosen only when exactly one is connected; two or
            // more force the user to name one.
            if (strTargetName == string.Empty)
            {
                if (connectedTargets.Length == 1)
                {
                    this._connectedTarget = connectedTargets[0];
                }
                else
                {
                    Console.WriteLine("More than one Gateway targets connected, must specify one.");
                    TargetManagementCore.TargetManager.Uninitialize();
                    return -1;
                }
            }
            else
            {
                foreach (ITarget t in connectedTargets)
                {
                    // The comparison is exact and case-sensitive, and the first target with a
                    // matching name wins.
                    if (strTargetName  == t.Name)
                    {
                        _connectedTarget = t;
                        break;
                    }
                }
            }

            if (_connectedTarget == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", strTargetName);
                TargetManagementCore.TargetManager.Uninitialize();
                return -1;
            }

            // The disable flag wins over any sig file path, which is then not read, and this
            // branch returns 0 after DisableGtes.
            if (flags.Contains("disable") || flags.Contains("d"))
            {
                //disable TM based sigenable                
                _connectedTarget.DisableGtes();
                Console.WriteLine("Target sig disabled.");
                TargetManagementCore.TargetManager.Uninitialize();
                return 0;

            }
            else
            {
                // The long name "path" is looked up before the alias "p", so if both are given the
                // long one is used.
                if (namedArgs.ContainsKey("path"))
                {
                    strSigfile = namedArgs["path"];
                }
                else if (namedArgs.ContainsKey("p"))
                {
                    strSigfile = namedArgs["p"];
                }
                
                int nRet = 0;
                // An empty path, or one naming no existing file, skips EnableGtes and makes the
                // command return 1.
                if (strSigfile != string.Empty && File.Exists(strSigfile))
                {
                    //Use our own enabler.
                    nRet = this._connectedTarget.EnableGtes(strSigfile); 
                    // A nonzero code from EnableGtes is printed and becomes the command's exit
                    // value unchanged; 0 means success.
                    if (nRet != 0)
                    {
                        Console.WriteLine("Sig enablement failed, error code: {0}", nRet);
                    }
                    else
                    {
                        Console.WriteLine("Sig Enablement succeeded.");
                    }
                }
                else
                {
                    Console.WriteLine("Must specify valid sig file Path");
                    nRet = 1;
                }
                TargetManagementCore.TargetManager.Uninitialize(); 
                return nRet; 
            }

        }
    }
}
