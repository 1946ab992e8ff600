using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ProfileManagement.Core;

namespace SimTargetManagement.Core
{
    /// <summary>
    /// The settings and the repository of simulation targets: one folder a target, holding
    /// Target.xml and the target's file system.
    /// </summary>
    public static class SimTargetManager
    {
        public static Settings Settings { get; private set; }

        public static string TargetsDirectory
        {
            get { return Settings.TargetsRepositoryPath; }
        }

        /// <summary>
        /// Reads Settings.xml beside the TM executable; paths it does not give default to the
        /// folders Targets and Profiles there.
        /// </summary>
        public static void LoadSettings()
        {
            Settings settings = new Settings();
            if (File.Exists(Settings.FilePath))
            {
                using (FileStream stream = File.OpenRead(Settings.FilePath))
                {
                    settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                }
            }
            if (string.IsNullOrEmpty(settings.TargetsRepositoryPath))
            {
                settings.TargetsRepositoryPath = Path.Combine(AppContext.BaseDirectory, "Targets");
            }
            if (string.IsNullOrEmpty(settings.ProfilesRepositoryPath))
            {
                settings.ProfilesRepositoryPath = Path.Combine(AppContext.BaseDirectory, "Profiles");
            }
            Settings = settings;
            ProfileManager.ProfileLibraryDirectory = settings.ProfilesRepositoryPath;
        }

        /// <summary>
        /// Finds a target by the path of its folder, else by its name in the repository; null
        /// when neither holds one.
        /// </summary>
        public static SimTarget GetTarget(string nameOrPath)
        {
            if (SimTarget.IsTargetDirectory(nameOrPath))
            {
                return SimTarget.Load(nameOrPath);
            }
            string repositoryPath = Path.Combine(TargetsDirectory, nameOrPath);
            return SimTarget.IsTargetDirectory(repositoryPath) ? SimTarget.Load(repositoryPath) : null;
        }

        public static SimTarget[] GetTargets()
        {
            List<SimTarget> targets = new List<SimTarget>();
            if (Directory.Exists(TargetsDirectory))
            {
                string[] folders = Directory.GetDirectories(TargetsDirectory);
                Array.Sort(folders);
                foreach (string folder in folders)
                {
                    if (SimTarget.IsTargetDirectory(folder))
                    {
                        targets.Add(SimTarget.Load(folder));
                    }
                }
            }
            return targets.ToArray();
        }

        /// <summary>
        /// Throws when the name is empty, is no valid folder name, or belongs to a target in the
        /// repository.
        /// </summary>
        public static void ValidateTargetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("The target name must not be empty.");
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
            {
                throw new ArgumentException(string.Format("\"{0}\" is not a valid target name.", name));
            }
            foreach (SimTarget target in GetTargets())
            {
                if (string.Equals(target.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException(string.Format("A target named \"{0}\" already exists.", name));
                }
            }
        }

        public static SimTarget CreateTarget(DeviceProfile profile, string name)
        {
            return CreateTarget(profile, name, Path.Combine(TargetsDirectory, name));
        }

        /// <summary>
        /// Makes a target of the profile in the folder at path, which must be new or empty. The
        /// platform and the profile's files are checked before anything is created.
        /// </summary>
        public static SimTarget CreateTarget(DeviceProfile profile, string name, string path)
        {
            string platformPath = Path.Combine(ProfileManager.PlatformsDirectory, profile.Platform ?? string.Empty);
            if (string.IsNullOrEmpty(profile.Platform) || !Directory.Exists(platformPath))
            {
                List<string> platforms = new List<string>();
                if (Directory.Exists(ProfileManager.PlatformsDirectory))
                {
                    foreach (string folder in Directory.GetDirectories(ProfileManager.PlatformsDirectory))
                    {
                        platforms.Add(Path.GetFileName(folder));
                    }
                }
                if (platforms.Count > 0)
                {
                    platforms.Sort();
                    throw new MissingPlatformException(profile.Platform, platforms);
                }
                throw new MissingSourcesException(new List<string>() { profile.Platform }, new List<string>());
            }

            List<string> missingFiles = new List<string>();
            foreach (string file in profile.Files)
            {
                string source = Path.Combine(platformPath, file);
                if (!File.Exists(source) && !Directory.Exists(source))
                {
                    missingFiles.Add(file);
                }
            }
            if (missingFiles.Count > 0)
            {
                throw new MissingSourcesException(new List<string>(), missingFiles);
            }

            if (File.Exists(path) || (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length > 0))
            {
                throw new IOException(string.Format("\"{0}\" is not a new or empty folder.", path));
            }

            Directory.CreateDirectory(Path.Combine(path, "fs"));
            profile.CopyPlatformFiles(path);
            return SimTarget.Create(path, name, profile);
        }

        /// <summary>
        /// Asks the named running target, or every running target in the repository when the
        /// name is empty, for the programs connected to it. False when the named target does not
        /// exist or does not run.
        /// </summary>
        public static bool GetSimulatorTargetNames(ref List<string> names, string targetName)
        {
            List<SimTarget> targets = new List<SimTarget>();
            if (targetName == string.Empty)
            {
                targets.AddRange(GetTargets());
            }
            else
            {
                SimTarget target = GetTarget(targetName);
                if (target == null || target.ProcessId == -1)
                {
                    return false;
                }
                targets.Add(target);
            }

            foreach (SimTarget target in targets)
            {
                if (target.ConnectToRunningTarget(10000))
                {
                    try
                    {
                        names.AddRange(target.Request("CLIENTS"));
                    }
                    finally
                    {
                        target.Disconnect(10000);
                    }
                }
            }
            return true;
        }
    }
}
