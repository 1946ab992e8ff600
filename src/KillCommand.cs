/*
 * Implements the "kill" command. It finds a sim target by name or folder path and reads an
 * optional timeout. It then asks the target to shut down, and kills its process if ShutDown
 * returns false. While that runs, a handler prints the target's status messages to the console.
 * Bad arguments raise CLIParameterException, and any failure during shutdown or kill is rethrown
 * as CLIExecutionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CLI.Core;
using SimTargetManagement.Core;


namespace SimTargetManagement.TM
{
	class KillCommand : CLICommand
	{
		public override string Name
		{
			get { return "kill"; }
		}

		public override string Alias
		{
			get { return "k"; }
		}

		public override string HelpSummary
		{
			get { return "Terminates the target process for the specified target, if the target is running."; }
		}

		public override string Usage
		{
			get { return "kill TargetNameOrPath [-t=timeout]"; }
		}

		public override CLIUnnamedParameter[] UnNamedParameters
		{
			get
			{
				List<CLIUnnamedParameter> paramList = new List<CLIUnnamedParameter>();
				paramList.Add(new CLIUnnamedParameter(
					"TargetNameOrPath",
					"The name of the target to stop, or the path to the folder that contains it."
					)
				);
				return paramList.ToArray();
			}
		}

		public override CLINamedParameter[] NamedParameters
		{
			get
			{
				List<CLINamedParameter> paramList = new List<CLINamedParameter>();
				paramList.Add(new CLINamedParameter(
					"timeout",
					"t",
					"The number of milliseconds to wait before forcefully terminating the target's process."
					)
				);
				return paramList.ToArray();
			}
		}


		public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
		{
			// unnamedArgs[0] holds the command word itself, so the target is at index 1 and a
			// count below two means no target was given.
			if (unnamedArgs.Count < 2)
			{
				throw new CLIParameterException("Must specify a target.");
			}

			string	nameOrPath	= unnamedArgs[1];
			SimTarget	target		= SimTargetManager.GetTarget(nameOrPath);
			if(target == null)
			{
				throw new CLIParameterException(string.Format("Target \"{0}\" does not exist.", nameOrPath));
			}

			// The 10000 ms default applies only when neither "timeout" nor "t" is present; if both
			// are given, the long name wins because it is checked first.
			int timeout = 10000;

			if (namedArgs.ContainsKey("timeout"))
			{
				try
				{
					timeout = Int32.Parse(namedArgs["timeout"]);
				}
				catch (FormatException formatEx)
				{
					throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["timeout"]), formatEx);
				}
			}
			else if (namedArgs.ContainsKey("t"))
			{
				try
				{
					timeout = Int32.Parse(namedArgs["t"]);
				}
				catch (FormatException formatEx)
				{
					throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["t"]), formatEx);
				}
			}

			try
			{
				// Subscribing before ShutDown lets messages from both ShutDown and the fallback
				// Kill reach the console.
				target.StatusUpdated += new GenericMessageEventHandler(TargetStatusUpdated);
				if (!target.ShutDown(timeout))
				{
					target.Kill(timeout);
				}
				// A new delegate instance still removes the handler, because delegates compare
				// equal when they wrap the same method on the same object.
				target.StatusUpdated -= new GenericMessageEventHandler(TargetStatusUpdated);
			}
			catch (Exception ex)
			{
				throw new CLIExecutionException("Unable to kill target.", ex);
			}

			return 0;
		}

		/// <summary>
		/// Prints each status message as is, one per line.
		/// </summary>
		private void TargetStatusUpdated(object sender, GenericMessageEventArgs eventArgs)
		{
			Console.WriteLine(eventArgs.Message);
		}

	}
}
