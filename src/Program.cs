/*
 * Entry point for TM.exe. It loads the sim target manager's stored settings, registers one
 * instance of each command with a CLIEngine, and hands the raw arguments to the engine. The
 * engine's result becomes the process exit code.
 */
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
	class Program
	{
		static int Main(string[] args)
		{
			// Runs before any command is registered or executed, so commands that read or change
			// SimTargetManager.Settings work on the loaded values.
			SimTargetManager.LoadSettings();

			// "TM.exe" is the program name the engine is constructed with.
			CLIEngine cle = new CLIEngine("TM.exe");

			cle.Commands.Add(new ListProfilesCommand());
			cle.Commands.Add(new ListTargetsCommand());
			cle.Commands.Add(new TargetDirectoryCommand());
			cle.Commands.Add(new CreateCommand());
			cle.Commands.Add(new DeleteCommand());
			cle.Commands.Add(new StartCommand());
			cle.Commands.Add(new KillCommand());
			cle.Commands.Add(new WaitCommand());
			cle.Commands.Add(new CopyCommand());
			cle.Commands.Add(new RemoveCommand());
			cle.Commands.Add(new StartAppCommand());
			cle.Commands.Add(new GetAppStatusCommand());
			cle.Commands.Add(new StopAppCommand());
			cle.Commands.Add(new GetProcessIdCommand());
			cle.Commands.Add(new GetTargetsDirectoryCommand());
			cle.Commands.Add(new SetTargetsDirectoryCommand());
			cle.Commands.Add(new GetProfilesDirectoryCommand());
			cle.Commands.Add(new SetProfilesDirectoryCommand());
			cle.Commands.Add(new GetConnectedAppsCommand());
			cle.Commands.Add(new SendSimEventStringCommand());
			cle.Commands.Add(new SendProxyInvokeCommand());
            cle.Commands.Add(new KillConnectionMonitorCommand());
			cle.Commands.Add(new DesEnableCommand());
			cle.Commands.Add(new SigEnableCommand());
			cle.Commands.Add(new EnablementStatusCommand());
			cle.Commands.Add(new InstallCommand());

			// Main returns this value directly, so it becomes the exit code seen by the calling
			// shell or script.
			return cle.Execute(args);
		}

	}
}
