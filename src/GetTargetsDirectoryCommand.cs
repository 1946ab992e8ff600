/*
 * Prints SimTargetManager.TargetsDirectory on one line and always returns 0.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    class GetTargetsDirectoryCommand : CLICommand
    {
        public override string Name
        {
            get { return "GetTargetsDirectory"; }
        }
        public override string Alias
        {
            get { return "gtd"; }
        }
        public override string HelpSummary
        {
            get { return "Gets the path of the targets directory."; }
        }
        public override string Usage
        {
            get { return "GetTargetsDirectory"; }
        }

        /// <summary>
        /// No argument checks are made, so extra arguments are accepted and ignored.
        /// </summary>
        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            Console.WriteLine(SimTargetManager.TargetsDirectory);
            return 0;
        }
    }
}
