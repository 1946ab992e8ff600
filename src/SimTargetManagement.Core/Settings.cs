/*
 * Holds the two repository paths as public properties, which XmlSerializer reads and writes; Save
 * overwrites Settings.xml in the application's base folder with the current values.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SimTargetManagement.Core
{
    /// <summary>
    /// TM's settings, kept in Settings.xml beside the TM executable.
    /// </summary>
    public class Settings
    {
        public string TargetsRepositoryPath { get; set; }
        public string ProfilesRepositoryPath { get; set; }

        internal static string FilePath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Settings.xml"); }
        }

        public void Save()
        {
            using (FileStream stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }
    }
}
