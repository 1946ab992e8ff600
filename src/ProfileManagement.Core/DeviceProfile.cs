using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common.FileSystemUtilities;

namespace ProfileManagement.Core
{
    /// <summary>
    /// A device profile: the platform it is made for and the platform files (or folders) a target
    /// made from it takes, as paths relative to the platform folder. Its name is its file name.
    /// </summary>
    public class DeviceProfile
    {
        private string _filePath;

        public event ProgressMessageEventHandler CopyPlatformFilesProgress;

        public string Platform { get; set; }

        [XmlArrayItem("File")]
        public List<string> Files { get; set; } = new List<string>();

        [XmlIgnore]
        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(_filePath); }
        }

        internal static DeviceProfile Load(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                DeviceProfile profile = (DeviceProfile)new XmlSerializer(typeof(DeviceProfile)).Deserialize(stream);
                profile._filePath = filePath;
                return profile;
            }
        }

        /// <summary>
        /// Points the profile at another platform and saves it.
        /// </summary>
        public void UpdatePlatformName(string platformName)
        {
            Platform = platformName;
            using (FileStream stream = File.Create(_filePath))
            {
                new XmlSerializer(typeof(DeviceProfile)).Serialize(stream, this);
            }
        }

        /// <summary>
        /// Copies the profile's files from its platform folder into destination, keeping their
        /// relative paths, and reports each one.
        /// </summary>
        internal void CopyPlatformFiles(string destination)
        {
            string platformPath = Path.Combine(ProfileManager.PlatformsDirectory, Platform);
            foreach (string file in Files)
            {
                string source = Path.Combine(platformPath, file);
                string target = Path.Combine(destination, file);
                if (Directory.Exists(source))
                {
                    FileSystem.CopyDirectory(source, target, false);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(source, target);
                }
                if (CopyPlatformFilesProgress != null)
                {
                    CopyPlatformFilesProgress(this, new ProgressMessageEventArgs("Copied " + file));
                }
            }
        }
    }
}
