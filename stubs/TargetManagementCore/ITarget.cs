using System;

namespace TargetManagementCore
{
    public enum EnablementState
    {
        Enabled,
        Disabled
    }

    /// <summary>
    /// A physical device and its two enablements: des (through the des server) and sig (through
    /// a test sig file).
    /// </summary>
    public interface ITarget
    {
        string Name { get; }
        string UniqueId { get; }
        EnablementState TepState { get; }
        EnablementState GtesState { get; }
        DateTime ExpireDate { get; }

        void DisableTep();
        void DisableGtes();
        int EnableTep(string userName, string password, ref string error);
        int EnableGtes(string sigFilePath);
    }
}
