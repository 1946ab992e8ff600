/*
 * Implements ListProfiles, printing the Name of each DeviceProfile returned by
 * ProfileManager.GetProfiles on its own line; arguments are ignored.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using ProfileManagement.Core;


namespace SimTargetManagement.TM
{
    class ListProfilesCommand : CLICommand
    {
		public override string Name
		{
			get{ return "ListProfiles"; }
		}

		public override string Alias
		{
			get{ return "lp"; }
		}

		public override string HelpSummary
		{
			get{ return "Lists the profiles that are currently on the system."; }
		}

		public override string Usage
		{
			get{ return "ListProfiles"; }
		}


		public override int Execute (List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
		{
			// If no profiles exist, nothing is printed and the command still returns 0.
			foreach (DeviceProfile p in ProfileManager.GetProfiles())
			{
				Console.WriteLine(p.Name);
			}
			return 0;
		}

    }
}
