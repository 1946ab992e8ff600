/*
 * Copies a file or a whole directory between host paths and a simulated target's file area. Any
 * argument that starts with fs:/, in any letter case, is rewritten to point into the target's own
 * fs folder before use. Execute looks up the target and turns both paths into host paths through
 * ConvertToWindowsPath. It then takes the file branch or the directory branch depending on what
 * the source is. The overwrite flag decides both whether existing files are replaced and whether
 * their attributes are reset first, and every failure inside the copy surfaces as a
 * CLIExecutionException wrapping the original error.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using System.IO;
using Common.FileSystemUtilities;


namespace SimTargetManagement.TM
{
    class CopyCommand : CLICommand
    {
        /// <summary>
        /// Prefix that marks a path inside the target; it is lower case because IsFsPath lowercases
        /// the input before comparing.
        /// </summary>
        const string _fsRoot = @"fs:/";

        public override string Name
        {
            get { return "copy"; }
        }
        public override string Alias
        {
            get { return "cp"; }
        }
        public override string HelpSummary
        {
            get { return "Copies files or directories to/from a target."; }
        }
        public override string Usage
        {
            get { return "copy TargetNameOrPath SourcePath DestinationPath [-o]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name of the target to copy files to/from, or the path to the folder that contains it."));
                parameters.Add(new CLIUnnamedParameter("SourcePath", "The source path of the file or directory to be copied."));
                parameters.Add(new CLIUnnamedParameter("DestinationPath", "The destination path of the file or directory to be copied. Must specify the file name when copying a file."));

                return parameters.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> flags = new List<CLIFlag>();
                flags.Add(new CLIFlag("Overwrite", "o", "When present, overwrites any existing files in the destination."));
                return flags.ToArray();
            }
        }

        /// <summary>
        /// True for paths such as fs:/a or FS:/a, since the input is lowercased first; any path
        /// without the prefix, including one shorter than it, gives false.
        /// </summary>
        private static bool IsFsPath(string path)
        {
            return path.ToLower().StartsWith(_fsRoot);
        }

        /// <summary>
        /// Maps fs:/ paths into the fs subfolder of the target's DirectoryPath and returns any
        /// other path unchanged. For example, with DirectoryPath C:\T\alpha, fs:/sys/app.bin
        /// becomes C:\T\alpha\fs\sys/app.bin, the remainder after the prefix being appended as
        /// given.
        /// </summary>
        private static string ConvertToWindowsPath(SimTarget target, string fsPath)
        {
            string result = fsPath;

            if (IsFsPath(fsPath))
            {
                string relPath = fsPath.Substring(_fsRoot.Length);
                result = Path.Combine(target.DirectoryPath, "fs");
                result = Path.Combine(result, relPath);
            }

            return result;
        }

        /// <summary>
        /// Returns 0 after a successful copy and -1 when the target cannot be found; a short
        /// argument list and copy failures are thrown as CLI exceptions instead.
        /// </summary>
        public override int Execute(List<string> unnamedArgs, System.Collections.Generic.Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is not read; the three parameters sit at indexes 1 to 3, so fewer than four
            // entries means one of them is missing.
            if (unnamedArgs.Count < 4)
            {
                throw new CLIParameterException("TargetNameOrPath, SourcePath, and DestinationPath must be specified");
            }

            SimTarget target = SimTargetManager.GetTarget(unnamedArgs[1]);

            if (target == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
                return -1;
            }

            bool overwrite = false;

            if (flags.Contains("o") || flags.Contains("Overwrite"))
            {
                overwrite = true;
            }

            // Both paths are converted against the same target, so either side may be on the
            // target or on the host, and both may be on the target.
            string sourcePath = ConvertToWindowsPath(target, unnamedArgs[2]);
            string targetPath = ConvertToWindowsPath(target, unnamedArgs[3]);

            try
            {
                if (File.Exists(sourcePath))
                {
                    FileInfo sourceFileInfo = new FileInfo(sourcePath);
                    FileInfo targetFileInfo;

                    // A destination ending in a dot names a folder: the dots are trimmed and the
                    // source file name appended, so fs:/dir/. with source a.txt ends as the fs
                    // folder's dir/a.txt. Without the dot the destination is taken as the full
                    // file name.
                    if (targetPath.EndsWith("."))
                    {
                        targetPath = targetPath.TrimEnd('.');
                        targetPath = Path.Combine(targetPath, sourceFileInfo.Name);
                    }

                    targetFileInfo = new FileInfo(targetPath);

                    // Missing parent folders are created so CopyTo has somewhere to write.
                    if (!targetFileInfo.Directory.Exists)
                    {
                        targetFileInfo.Directory.Create();
                    }

                    // Resetting the attributes to Normal clears a read-only mark that would
                    // otherwise make the overwriting copy fail.
                    if (overwrite && targetFileInfo.Exists)
                    {
                        targetFileInfo.Attributes = FileAttributes.Normal;
                    }

                    // Without overwrite, an existing destination file makes CopyTo throw, which
                    // the catch below reports.
                    sourceFileInfo.CopyTo(targetPath, overwrite);
                }
                else if (Directory.Exists(sourcePath))
                {
                    // The same attribute reset is applied to an existing destination folder before
                    // FileSystem.CopyDirectory copies into it with the same overwrite choice.
                    if (overwrite && Directory.Exists(targetPath))
                    {
                        FileSystem.SetFileAttributes(targetPath, true, FileAttributes.Normal);
                    }

                    FileSystem.CopyDirectory(sourcePath, targetPath, overwrite);
                }
                else
                {
                    // This exception is thrown inside the try, so the catch below wraps it again
                    // as "Unable to copy file." with this one as its inner exception.
                    throw new CLIExecutionException(string.Format(@"Unable to find ""{0}""", unnamedArgs[2]));
                }
            }
            catch (Exception e)
            {
                // The error text is matched to give a clearer message when a file was copied onto
                // a path that is a directory.
                if (e.Message.Contains("is a directory, not a file"))
                {
                    throw new CLIExecutionException("Unable to copy file, must specify the file name in the DestinationPath when copying a file.", e);
                }
                else
                {
                    throw new CLIExecutionException("Unable to copy file.", e);
                }
            }

            // The success message echoes the arguments as typed, not the converted host paths.
            Console.WriteLine(@"Successfully copied ""{0}"" to ""{1}""", unnamedArgs[2], unnamedArgs[3]);

            return 0;
        }
    }
}
