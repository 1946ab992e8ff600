/*
 * Implements "remove", which deletes a file or directory inside a sim target. A path beginning
 * with "fs:/", in any letter case, is mapped into the target's "fs" subfolder; any other path is
 * used unchanged. With the Force flag, attributes are reset to Normal before deleting so read-only
 * items can be removed. An unknown target prints a message and returns -1, while a missing path or
 * failed delete throws CLIExecutionException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Common.FileSystemUtilities;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
	class RemoveCommand : CLICommand
	{
		public override string Name
		{
			get{ return "remove"; }
		}

		public override string Alias
		{
			get{ return "rm"; }
		}

		public override string HelpSummary
		{
			get{ return "Removes files or directories from a target."; }
		}

		public override string Usage
		{
			get{ return "remove TargetNameOrPath RemovePath [-f]"; }
		}

		public override CLIUnnamedParameter[] UnNamedParameters
		{
			get
			{
				List<CLIUnnamedParameter> parms = new List<CLIUnnamedParameter>();

				parms.Add
				(
					new CLIUnnamedParameter
					(
						"TargetNameOrPath",
						"The name of the target to remove files from, or the path to the folder that contains it."
					)
				);

				parms.Add
				(
					new CLIUnnamedParameter
					(
						"RemovePath",
						"The path of the file or directory to be removed."
					)
				);

				return parms.ToArray();
			}
		}

		public override CLIFlag[] Flags
		{
			get
			{
				List<CLIFlag> flags = new List<CLIFlag>();

				flags.Add
				(
					new CLIFlag
					(
						"Force",
						"f",
						"When present, forces deletion even if the file is read-only."
					)
				);

				return flags.ToArray();
			}
		}

		/// <summary>
		/// Kept lower case because IsFsPath lower-cases the input before comparing, so "FS:/" and
		/// "fs:/" both match.
		/// </summary>
		string _fsRoot = "fs:/";

		private bool IsFsPath(string path)
		{
			return path.ToLower().StartsWith(_fsRoot);
		}

		/// <summary>
		/// Example: with target.DirectoryPath "C:\T" and input "FS:/data/a.txt", fixedPath is
		/// "data/a.txt" and the result is "C:\T\fs\data/a.txt".
		/// </summary>
		private string ConvertToWindowsPath(SimTarget target, string fsPath)
		{
			string windowsPath = fsPath;

			if( IsFsPath(fsPath) )
			{
				string fixedPath = fsPath.Substring(_fsRoot.Length);
				windowsPath = Path.Combine(target.DirectoryPath, "fs");
				windowsPath = Path.Combine(windowsPath, fixedPath);
			}

			return windowsPath;
		}

		public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
		{
			// Index 0 is the command word, so the target is at index 1 and the path to remove is
			// at index 2.
			if (unnamedArgs.Count < 3)
			{
				throw new CLIParameterException("TargetNameOrPath and RemovePath must be specified");
			}

			SimTarget targ = SimTargetManager.GetTarget(unnamedArgs[1]);
			if( targ == null )
			{
				Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
				return -1;
			}

			bool forceDelete = false;
			if(  flags.Contains("f") || flags.Contains("Force") )
			{
				forceDelete = true;
			}

			string removePath = ConvertToWindowsPath(targ, unnamedArgs[2]);

			try
			{
				// Files are checked before directories; a path that is neither reaches the else
				// branch.
				if( File.Exists(removePath) )
				{
					FileInfo fInfo = new FileInfo(removePath);
					if (forceDelete && fInfo.Exists)
					{
						fInfo.Attributes = FileAttributes.Normal;
					}

					fInfo.Delete();
				}
				else if( Directory.Exists(removePath) )
				{
					if (forceDelete && Directory.Exists(removePath))
					{
						FileSystem.SetFileAttributes(removePath, true, FileAttributes.Normal);
					}

					FileSystem.DeleteDirectory(removePath);
				}
				else
				{
					// This throw is inside the try, so the catch below wraps it again as the inner
					// exception of "Unable to remove file.".
					throw new CLIExecutionException(string.Format("Unable to find \"{0}\"", unnamedArgs[2]));
				}
			}
			catch(Exception ex)
			{
				throw new CLIExecutionException("Unable to remove file.", ex);
			}

			// Echoes the path as typed, not the mapped Windows path.
			Console.WriteLine("Successfully removed \"{0}\"", unnamedArgs[2]);
			return 0;
		}
	}
}
