/*
 * Checks TM's physical-device commands against two devices that the constructor writes to
 * devices.txt, the file _sandbox.Devices names. The commands covered are listing, enablement
 * status, disabling that is kept in that file, a refused sig enable, and how a command picks its
 * device. The constructor runs before each test, so every test starts from the same two lines. A
 * command given no device name uses the one connected device.
 */
using System;
using System.IO;
using Xunit;

namespace TM.Tests
{
    public class DeviceTests : IDisposable
    {
        private Sandbox _sandbox = new Sandbox();

        public DeviceTests()
        {
            // Fields are name, unique id, connected, des state, sig state and expiry. Only the
            // first device is connected.
            _sandbox.Write("devices.txt",
                "356938035643809 IMEI-356938035643809 yes Enabled Enabled 2027-06-30T09:05:00\n" +
                "356938035643810 IMEI-356938035643810 no Disabled Enabled 2027-01-02T10:00:00\n");
        }

        public void Dispose()
        {
            _sandbox.Dispose();
        }

        [Fact]
        public void ListTargetsShowsPhysicalTargets()
        {
            // -p lists every device by unique id in file order; adding -c keeps only the connected
            // one. A plain lt prints both sections under headers, with a blank line between them.
            Assert.Equal("IMEI-356938035643809\nIMEI-356938035643810\n", _sandbox.Run("ListTargets", "-p").Output);
            Assert.Equal("IMEI-356938035643809\n", _sandbox.Run("lt", "-p", "-c").Output);

            _sandbox.MakeTarget();
            Assert.Equal("Simulation Targets:\nt1\n\nPhysical Targets:\nIMEI-356938035643809\nIMEI-356938035643810\n", _sandbox.Run("lt").Output);
        }

        [Fact]
        public void EnablementStatusShowsBothStatesAndTheExpiry()
        {
            Result status = _sandbox.Run("enablestatus");
            Assert.Equal(0, status.ExitCode);
            // 2027-06-30T09:05:00 is a Wednesday and prints as "Wednesday 6 30 9:5:0 2027", with
            // month, hour, minute and second unpadded. Naming the connected device gives the same
            // output as naming none.
            Assert.Equal("Des eanble is Enabled\nSig enable is Enabled\nExpire Time: Wednesday 6 30 9:5:0 2027\n", status.Output);
            Assert.Equal(status.Output, _sandbox.Run("es", "356938035643809").Output);
        }

        [Fact]
        public void DisablingIsStoredInTheDevicesFile()
        {
            // Each disable is saved, so later runs show it. The file's first line ends with both
            // states Disabled and its expiry unchanged, and the second line stays.
            Assert.Contains("Target des disabled.", _sandbox.Run("desenable", "-d").Output);
            Assert.Contains("Des eanble is Disabled\nSig enable is Enabled", _sandbox.Run("es").Output);
            Assert.Contains("Target sig disabled.", _sandbox.Run("se", "356938035643809", "-disable").Output);
            Assert.Contains("Des eanble is Disabled\nSig enable is Disabled", _sandbox.Run("es").Output);
            Assert.StartsWith("356938035643809 IMEI-356938035643809 yes Disabled Disabled 2027-06-30T09:05:00\n356938035643810", File.ReadAllText(_sandbox.Devices));
        }

        [Fact]
        public void SigEnableRefuses()
        {
            // Write returns the path it wrote. An existing sig file is refused with a nonzero exit
            // code that the message repeats, a missing file exits 1, and the sig state stays
            // Enabled after both.
            string sigFile = _sandbox.Write("test.sig", "sig");
            Result refused = _sandbox.Run("sigenable", "356938035643809", "-p=" + sigFile);
            Assert.NotEqual(0, refused.ExitCode);
            Assert.Contains("Sig enablement failed, error code: " + refused.ExitCode, refused.Output);

            Result noFile = _sandbox.Run("se", "356938035643809", "-path=" + Path.Combine(_sandbox.Root, "none.sig"));
            Assert.Equal(1, noFile.ExitCode);
            Assert.Contains("Must specify valid sig file Path", noFile.Output);
            Assert.Contains("Sig enable is Enabled", _sandbox.Run("es").Output);
        }

        [Theory]
        [InlineData("es")]
        [InlineData("de")]
        [InlineData("se")]
        public void TheDeviceIsChosenByNameOrAsTheOnlyOneConnected(string command)
        {
            // The second device is listed but not connected, so its name is not found. Two
            // positional arguments are too many.
            Assert.Contains("Target \"356938035643810\" does not exist.", _sandbox.Run(command, "356938035643810", "-d").Output);
            Assert.Contains("Too many arguments.", _sandbox.Run(command, "a", "b").Output);

            // Once both devices are connected, a command with no name must exit 255 and ask for
            // one, while naming either one succeeds.
            File.WriteAllText(_sandbox.Devices, File.ReadAllText(_sandbox.Devices).Replace(" no ", " yes "));
            Result two = _sandbox.Run(command, "-d");
            Assert.Equal(255, two.ExitCode);
            Assert.Contains("More than one Gateway targets connected, must specify one.", two.Output);
            Assert.Equal(0, _sandbox.Run(command, "356938035643810", "-d").ExitCode);

            // With Devices naming a file that does not exist, no device is connected and the
            // command reports that.
            _sandbox.Devices = Path.Combine(_sandbox.Root, "none.txt");
            Assert.Contains("No connected physical target", _sandbox.Run(command, "-d").Output);
        }
    }
}
