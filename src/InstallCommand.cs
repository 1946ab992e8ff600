/*
 * Defines the "install" console command (alias "i"), which takes a target name or folder path and
 * a package path, checks that the target exists and has a running process, reads an optional
 * collection string, then prints the package path with that string. Targets are looked up through
 * SimTargetManager, and the base CLICommand supplies the parsed unnamed, named and flag arguments
 * to Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CLI.Core;
using TargetManagementCore;
using Common.FileSystemUtilities;
using ProfileManagement.Core;

using SimTargetManager = SimTargetManagement.Core.SimTargetManager;
using SimTarget = SimTargetManagement.Core.SimTarget;

namespace SimTargetManagement.TM
{
	internal class InstallCommand : CLICommand
	{
		public override string Name
		{
			get { return "install"; }
		}
		public override string Alias
		{
			get { return "i"; }
		}
		public override string HelpSummary
		{
			get { return "Installs Packages on a target."; }
		}
		public override string Usage
		{
			get
			{
				return "install TargetNameOrPath PackagePath [/collection(i)=\"...\"]";
			}
		}
		public override CLIUnnamedParameter[] UnNamedParameters
		{
			get
			{
				List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
				parameters.Add(new CLIUnnamedParameter("targetNameOrPath", "The name of a target to install packages on, or the path to the folder that contains the target."));
				return parameters.ToArray();
			}
		}
		public override CLINamedParameter[] NamedParameters
		{
			get
			{
				List<CLINamedParameter> parameters = new List<CLINamedParameter>();
				parameters.Add(new CLINamedParameter("collection", "c", @"When present is a collection of extra paramaters like destination of the package."));
				return parameters.ToArray();
			}
		}
		public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
		{
			// Index 0 is the command word, so the target and the package path need three entries.
			// Too few throws a parameter exception instead of returning an error code.
			if (unnamedArgs.Count < 3)
			{
				throw new CLIParameterException("TargetNameOrPath and PackagePath must be specified");
			}

			// A null result ends the command with a console message and -1 rather than an
			// exception.
			SimTarget target = SimTargetManager.GetTarget(unnamedArgs[1]);
			if (target == null)
			{
				Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
				return -1;
			}

			// A ProcessId of -1 counts as not running and also ends the command with -1.
			if (target.ProcessId == -1)
			{
				Console.WriteLine("The target \"{0}\" is not running.", unnamedArgs[1]);
				return -1;
			}

			string extraCollection = string.Empty;
			// The short key "c" wins when both keys are present; with neither, the empty string is
			// printed as the collection.
			if (namedArgs.ContainsKey("c"))
			{
				extraCollection = namedArgs["c"];
			}
			else if (namedArgs.ContainsKey("collection"))
			{
				extraCollection = namedArgs["collection"];
			}

			string packagePath = unnamedArgs[2];

			Console.WriteLine("Installing Package file \"{0}\" with \"{1}\"", packagePath, extraCollection);

			// Reaching this line always yields 0; the only failure codes are the two -1 returns
			// above.
			return 0;
		}
	}
}
