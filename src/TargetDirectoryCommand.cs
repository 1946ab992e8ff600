/*
 * Prints the root directory of a simulated target, optionally in 8.3 short form, as the only
 * output line. Execute resolves the name or path from index 1 and reads the ShortPath flag. It
 * then writes target.DirectoryPath, passing it through FileSystem.MakeShortPath first when the
 * flag is set.
 */
using System;
using System.Collections.Generic;
using Common.FileSystemUtilities;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    class TargetDirectoryCommand : CLICommand
    {
        #region Public Properties

        public override string Name
        {
            get { return "TargetDirectory"; }
        }

        public override string Alias
        {
            get { return "td"; }
        }

        public override string HelpSummary
        {
            get { return "Writes the full path to the target's root directory to the console"; }
        }

        public override string Usage
        {
            get { return "TargetDirectory TargetNameOrPath [-s]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name or relative path of the target to get the absolute path to."));
                return args.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> args = new List<CLIFlag>();
                args.Add(new CLIFlag("ShortPath", "s", "Uses 8.3 format for the target path"));
                return args.ToArray();
            }
        }

        #endregion

        #region Public Methods

        public override int Execute(List<string> unnamedParameters, Dictionary<string, string> namedParameters, List<string> flags)
        {
            // Index 1 holds the target name or path, so fewer than two entries means none was
            // given; index 0 is not read.
            if (unnamedParameters.Count < 2)
            {
                throw new CLIParameterException("TargetName must be specified.");
            }

            SimTarget target = SimTargetManager.GetTarget(unnamedParameters[1]);
            // An unknown target prints a message and returns -1 instead of throwing, unlike the
            // start and wait commands.
            if (target == null)
            {
                System.Console.WriteLine("Target \"{0}\" does not exist.", unnamedParameters[1]);
                return -1;
            }


            //Shortpath
            bool bShortPath = false;
            // Either the long flag name or its alias "s" turns on the short form.
            if (flags.Contains("ShortPath") || flags.Contains("s"))
            {
                bShortPath = true;
            }

            string tp = target.DirectoryPath;
            if (bShortPath)
            {
                tp = FileSystem.MakeShortPath(tp);
            }

            // Only the path is written, so a script can capture it as the command's whole output;
            // the return is 0 whenever a target was found.
            System.Console.WriteLine(tp);

            return 0;
        }

        #endregion
    }
}
