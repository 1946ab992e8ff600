using System;
using System.Collections.Generic;

namespace SimTargetManagement.Core
{
    /// <summary>
    /// The profile's platform is not installed, but others are.
    /// </summary>
    public class MissingPlatformException : Exception
    {
        public MissingPlatformException(string platform, List<string> availablePlatforms)
            : base(string.Format("Platform \"{0}\" is not installed.", platform))
        {
            AvailablePlatforms = availablePlatforms;
        }

        public List<string> AvailablePlatforms { get; private set; }
    }

    /// <summary>
    /// A platform, or files that the profile takes from it, are missing.
    /// </summary>
    public class MissingSourcesException : Exception
    {
        public MissingSourcesException(List<string> missingPlatforms, List<string> missingFiles)
            : base("The sources of the profile are missing.")
        {
            MissingPlatforms = missingPlatforms;
            MissingFiles = missingFiles;
        }

        public List<string> MissingPlatforms { get; private set; }
        public List<string> MissingFiles { get; private set; }
    }
}
