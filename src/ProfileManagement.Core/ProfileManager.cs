using System;
using System.Collections.Generic;
using System.IO;

namespace ProfileManagement.Core
{
    /// <summary>
    /// The profile library: one XML file a profile, and the installed platforms in the folder
    /// Platforms beside them.
    /// </summary>
    public static class ProfileManager
    {
        /// <summary>
        /// Set from the settings when TM starts.
        /// </summary>
        public static string ProfileLibraryDirectory { get; set; }

        /// <summary>
        /// The folder that holds one folder per installed platform.
        /// </summary>
        internal static string PlatformsDirectory
        {
            get { return Path.Combine(ProfileLibraryDirectory, "Platforms"); }
        }

        public static DeviceProfile[] GetProfiles()
        {
            List<DeviceProfile> profiles = new List<DeviceProfile>();
            if (Directory.Exists(ProfileLibraryDirectory))
            {
                string[] files = Directory.GetFiles(ProfileLibraryDirectory, "*.xml");
                Array.Sort(files);
                foreach (string file in files)
                {
                    profiles.Add(DeviceProfile.Load(file));
                }
            }
            return profiles.ToArray();
        }

        /// <summary>
        /// Returns the named profile, or null when the library has none of that name.
        /// </summary>
        public static DeviceProfile GetProfile(string name)
        {
            string file = Path.Combine(ProfileLibraryDirectory, name + ".xml");
            return File.Exists(file) ? DeviceProfile.Load(file) : null;
        }
    }
}
