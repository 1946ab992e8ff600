/*
 * Prints ProfileManager.ProfileLibraryDirectory on one line and always returns 0.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using ProfileManagement.Core;

namespace SimTargetManagement.TM
{
    class GetProfilesDirectoryCommand : CLICommand
    {
        public override string Name
        {
            get { return "GetProfilesDirectory"; }
        }
        public override string Alias
        {
            get { return "gpd"; }
        }
        public override string HelpSummary
        {
            get { return "Gets the path of the profiles directory."; }
        }
        public override string Usage
        {
            get { return "GetProfilesDirectory"; }
        }

        /// <summary>
        /// No argument checks are made, so extra arguments are accepted and ignored.
        /// </summary>
        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            Console.WriteLine(ProfileManager.ProfileLibraryDirectory);
            return 0;
        }
    }
}
