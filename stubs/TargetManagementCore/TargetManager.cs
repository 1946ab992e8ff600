// Stand-in for the physical-device manager. Physical devices and their enablement servers are not
// rebuilt here: the devices are read from the file named by the environment variable TM_DEVICES,
// one a line: name, unique id, connected (yes/no), des state, sig state, expiry, e.g.
// 356938035643809 IMEI-356938035643809 yes Enabled Disabled 2027-06-30T09:05:00
// Disabling is written back to that file; enabling always refuses.
using System;
using System.Collections.Generic;
using System.IO;

namespace TargetManagementCore
{
    public static class TargetManager
    {
        /// <summary>
        /// The stand-in treats every listed device as each of these types.
        /// </summary>
        public enum TargetType
        {
            Physical,
            TargetType_Physical,
            WindowsMobile
        }

        private static string _devicesFile;
        private static List<PhysicalTarget> _targets = new List<PhysicalTarget>();

        public static void Initialize()
        {
            _targets.Clear();
            _devicesFile = Environment.GetEnvironmentVariable("TM_DEVICES");
            if (string.IsNullOrEmpty(_devicesFile) || !File.Exists(_devicesFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(_devicesFile))
            {
                if (line.Trim() != string.Empty)
                {
                    _targets.Add(PhysicalTarget.Parse(line));
                }
            }
        }

        public static void Uninitialize()
        {
            _targets.Clear();
            _devicesFile = null;
        }

        public static ITarget[] ListTargets(TargetType type)
        {
            return _targets.ToArray();
        }

        public static ITarget[] ListConnectedTargets(TargetType type)
        {
            return _targets.FindAll(target => target.Connected).ToArray();
        }

        /// <summary>
        /// Writes the devices back to the file, after a device changed its state.
        /// </summary>
        internal static void Save()
        {
            File.WriteAllLines(_devicesFile, _targets.ConvertAll(target => target.ToString()));
        }
    }
}
