/*
 * Creates a simulated target from a named device profile, optionally in a given folder, and prints
 * the profile's file-copy progress while it works. Execute resolves the profile, attaches a
 * progress handler, validates the name and calls SimTargetManager.CreateTarget. The handler is
 * detached in finally blocks whatever the outcome. When creation fails for a missing platform, the
 * user picks one of the offered platforms at the console, the profile is updated and creation is
 * tried once more with the same arguments. A MissingSourcesException on either attempt prints the
 * missing platforms and files; the result is 0 on success and -1 otherwise, apart from exceptions
 * the retry does not catch.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using ProfileManagement.Core;

namespace SimTargetManagement.TM
{
    class CreateCommand : CLICommand
    {
        public override string Name
        {
            get { return "create"; }
        }
        public override string Alias
        {
            get { return "c"; }
        }
        public override string HelpSummary
        {
            get { return "Creates a new target from the specified profile."; }
        }
        public override string Usage
        {
            get { return "create name profile [-path=\"pathToTarget\"]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("name", "The name of the new target."));
                parameters.Add(new CLIUnnamedParameter("profile", "The profile to use for creating the target."));
                return parameters.ToArray();
            }
        }

        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> parameters = new List<CLINamedParameter>();
                parameters.Add(new CLINamedParameter("path", "p", "(Optional) The path to the location where the target will be created. This can be an absolute or relative path, but must specify a unique folder that will contain only the created target. If you wish the folder to have the same name as the created target, then be sure to append the target name here. If the path parameter is not specified, the target will automatically be created in the default target repository in a subdirectory with the same name as the target."));
                return parameters.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is not read; the target name is at index 1 and the profile name at index 2.
            if (unnamedArgs.Count < 3)
            {
                throw new CLIParameterException("profile Name and Target Name must be specified");
            }


            string targetName = unnamedArgs[1];
            string profileName = unnamedArgs[2];

            DeviceProfile profile = ProfileManager.GetProfile(profileName);

            // An unknown profile is reported and returns -1 before any handler is attached, so
            // there is nothing to detach.
            if (profile == null)
            {
                Console.WriteLine("Error: Profile \"{0}\" does not exist.", profileName);
                return -1;
            }
            // Attached before creation so that progress from copying the platform files is printed
            // by ProfileCopyPlatformFilesProgress as it arrives.
            profile.CopyPlatformFilesProgress += new ProgressMessageEventHandler(ProfileCopyPlatformFilesProgress);

            string platformName;
            try
            {
                // Validation runs inside the try, so a rejected name goes through the same catch,
                // is printed with its message and returns -1.
                SimTargetManager.ValidateTargetName(targetName);
                // create target
                if (namedArgs.ContainsKey("p"))
                {
                    // When both p and path are given, p wins; the value is passed on exactly as
                    // typed.
                    SimTargetManager.CreateTarget(profile, targetName, namedArgs["p"]);
                }
                else if (namedArgs.ContainsKey("path"))
                {
                    SimTargetManager.CreateTarget(profile, targetName, namedArgs["path"]);
                }
                else
                {
                    // Without a path, CreateTarget is called with only the profile and the name.
                    SimTargetManager.CreateTarget(profile, targetName);
                }
            }
            catch (Exception e)
            {
                // Every failure first prints the target name and the exception message; the
                // branches below add detail for the two exception types they know.
                Console.WriteLine("Unable to create target \"{0}\"", targetName);
                Console.WriteLine(e.Message);
                // A missing platform is handled interactively instead of ending the command.
                if(e is MissingPlatformException)
                {
                    MissingPlatformException exception = e as MissingPlatformException;
                    Console.WriteLine("Please Select one of the following Platforms: ");
                    foreach (string platform in exception.AvailablePlatforms)
                    {
                        Console.WriteLine(platform);
                    }
                    // Whatever single line the user types is handed to UpdatePlatformName, and the
                    // retry below is what tests it.
                    platformName = Console.ReadLine();
                    profile.UpdatePlatformName(platformName);
                    try
                    {
                        // The retry keeps the path given, the short name winning as above.
                        if (namedArgs.ContainsKey("p") || namedArgs.ContainsKey("path"))
                        {
                            SimTargetManager.CreateTarget(profile, targetName, namedArgs.ContainsKey("p") ? namedArgs["p"] : namedArgs["path"]);
                        }
                        else
                        {
                            SimTargetManager.CreateTarget(profile, targetName);
                        }
                        // Success on the retry prints the same message as the normal path and
                        // returns 0 from inside the catch.
                        Console.WriteLine("Target \"{0}\" created successfully.", targetName);
                    }
                    catch (MissingSourcesException ex)
                    {
                        // Only MissingSourcesException is caught on the retry; any other exception
                        // leaves Execute after both finally blocks run.
                        Console.WriteLine("Target \"{0}\" creation failed, the platform selected doesn't match the profile.", targetName);
                        // Each list is printed only when it has entries, every entry indented by
                        // four spaces.
                        if (ex.MissingPlatforms.Count > 0)
                        {
                            Console.WriteLine("Missing Platforms:");
                            foreach (string platform in ex.MissingPlatforms)
                            {
                                Console.WriteLine("    " + platform);
                            }
                        }

                        if (ex.MissingFiles.Count > 0)
                        {
                            Console.WriteLine("Missing Files:");
                            foreach (string file in ex.MissingFiles)
                            {
                                Console.WriteLine("    " + file);
                            }

                        }
                        return -1;
                    }
                    finally
                    {
                        // Removing a delegate built from the same method and instance detaches the
                        // one added earlier; the outer finally repeats the removal, which has no
                        // effect once the handler is gone.
                        profile.CopyPlatformFilesProgress -= new ProgressMessageEventHandler(ProfileCopyPlatformFilesProgress);
                    }
                    return 0;
                }
                else if (e is MissingSourcesException)
                {
                    // Missing sources on the first attempt print the same two lists and then fall
                    // through to return -1.
                    MissingSourcesException exception = e as MissingSourcesException;
                    if (exception.MissingPlatforms.Count > 0)
                    {
                        Console.WriteLine("Missing Platforms:");
                        foreach (string platform in exception.MissingPlatforms)
                        {
                            Console.WriteLine("    " + platform);
                        }
                    }

                    if (exception.MissingFiles.Count > 0)
                    {
                        Console.WriteLine("Missing Files:");
                        foreach (string file in exception.MissingFiles)
                        {
                            Console.WriteLine("    " + file);
                        }

                    }

                }
                // Every other exception, including one from name validation, ends here with -1
                // after its message.
                return -1;
            }
            finally
            {
                // Runs on every exit from the try and the catch, including the returns inside the
                // catch.
                profile.CopyPlatformFilesProgress -= new ProgressMessageEventHandler(ProfileCopyPlatformFilesProgress);
            }
            // Reached only when the first CreateTarget call returned without throwing.
            Console.WriteLine("Target \"{0}\" created successfully.", targetName);
            return 0;
        }

        /// <summary>
        /// Prints each progress message on its own line; it is attached only for the length of one
        /// Execute call.
        /// </summary>
        private void ProfileCopyPlatformFilesProgress(object sender, ProgressMessageEventArgs e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
