// Stand-in device of stubs/TargetManagementCore: see TargetManager.cs.
using System;
using System.Globalization;

namespace TargetManagementCore
{
    internal class PhysicalTarget : ITarget
    {
        /// <summary>
        /// Returned by EnableTep: the des server, a sign-in service, cannot be reached here.
        /// </summary>
        public const int DesServerUnavailable = 2;

        /// <summary>
        /// Returned by EnableGtes: the sig file is a licence check that is not had here.
        /// </summary>
        public const int SigEnablementRefused = 3;

        public string Name { get; private set; }
        public string UniqueId { get; private set; }
        public bool Connected { get; private set; }
        public EnablementState TepState { get; private set; }
        public EnablementState GtesState { get; private set; }
        public DateTime ExpireDate { get; private set; }

        internal static PhysicalTarget Parse(string line)
        {
            string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            PhysicalTarget target = new PhysicalTarget();
            target.Name = fields[0];
            target.UniqueId = fields[1];
            target.Connected = fields[2] == "yes";
            target.TepState = Enum.Parse<EnablementState>(fields[3], true);
            target.GtesState = Enum.Parse<EnablementState>(fields[4], true);
            target.ExpireDate = DateTime.Parse(fields[5], CultureInfo.InvariantCulture);
            return target;
        }

        public override string ToString()
        {
            return string.Join(" ", Name, UniqueId, Connected ? "yes" : "no", TepState, GtesState, ExpireDate.ToString("s", CultureInfo.InvariantCulture));
        }

        public void DisableTep()
        {
            TepState = EnablementState.Disabled;
            TargetManager.Save();
        }

        public void DisableGtes()
        {
            GtesState = EnablementState.Disabled;
            TargetManager.Save();
        }

        public int EnableTep(string userName, string password, ref string error)
        {
            error = "The des server cannot be reached, so the device was not enabled";
            return DesServerUnavailable;
        }

        public int EnableGtes(string sigFilePath)
        {
            return SigEnablementRefused;
        }
    }
}
