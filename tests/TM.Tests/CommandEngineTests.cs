/*
 * Runs the TM command line through a Sandbox and checks its command engine: help output, directory
 * settings kept from one run to the next, error exits for a missing parameter or an unknown
 * command, and how commands, named values and flags can be typed in long, short or differently
 * cased forms. xUnit creates a new instance for each test, so each test gets its own Sandbox and
 * Dispose clears it afterwards.
 */
using System.IO;
using Xunit;

namespace TM.Tests
{
    public class CommandEngineTests : System.IDisposable
    {
        private Sandbox _sandbox = new Sandbox();

        public void Dispose()
        {
            _sandbox.Dispose();
        }

        [Fact]
        public void HelpListsCommandsAndTellsOne()
        {
            // A run with no arguments lists the commands and exits 0, as "help" alone does.
            Result list = _sandbox.Run();
            Assert.Equal(0, list.ExitCode);
            Assert.Contains("SetTargetsDirectory", list.Output);
            Assert.Contains("install", _sandbox.Run("help").Output);

            // Help for one command prints its usage line and each option in its long and short
            // spelling, here -path and -p.
            Result create = _sandbox.Run("help", "create");
            Assert.Equal(0, create.ExitCode);
            Assert.Contains("create name profile", create.Output);
            Assert.Contains("-path=value, -p=value", create.Output);
        }

        /// <summary>
        /// Each row mixes long names, short aliases and case. The folder name has a space, which
        /// checks that the path comes back whole in a separate run. The second set puts the setting
        /// back to the sandbox root.
        /// </summary>
        [Theory]
        [InlineData("std", "GetTargetsDirectory", "SetTargetsDirectory", "gtd")]
        [InlineData("SetProfilesDirectory", "gpd", "spd", "GetProfilesDirectory")]
        public void DirectoryIsSetThenReadInANewRun(string set, string get, string setAlias, string getAlias)
        {
            string folder = Path.Combine(_sandbox.Root, "other folder");
            Assert.Equal(0, _sandbox.Run(set, folder).ExitCode);
            // Trim drops the line ending, so the printed path must otherwise equal the folder
            // exactly.
            Assert.Equal(folder, _sandbox.Run(get).Output.Trim());
            Assert.Equal(0, _sandbox.Run(setAlias, _sandbox.Root).ExitCode);
            Assert.Equal(_sandbox.Root, _sandbox.Run(getAlias).Output.Trim());
        }

        [Fact]
        public void MissingParameterPrintsMessageAndUsage()
        {
            // std is the alias of SetTargetsDirectory. Without its path, it must exit 255 and
            // print both the message and the usage under the long name.
            Result result = _sandbox.Run("std");
            Assert.Equal(255, result.ExitCode);
            Assert.Contains("Must specify a path for setting the targets directory.", result.Output);
            Assert.Contains("Usage: TM.exe SetTargetsDirectory TargetsDirectoryPath", result.Output);
        }

        [Fact]
        public void UnknownCommandFails()
        {
            // An unknown command exits 255 and is quoted in the message. Help for an unknown name
            // fails with the same code.
            Result result = _sandbox.Run("nosuchcommand");
            Assert.Equal(255, result.ExitCode);
            Assert.Contains("Unknown command \"nosuchcommand\"", result.Output);
            Assert.Equal(255, _sandbox.Run("help", "nosuchcommand").ExitCode);
        }

        [Fact]
        public void NamedValuesAndFlagsReachTheCommandUnderTheSpellingTyped()
        {
            // MakeTarget gives the sandbox the simulation target t1. create then builds t2 and t3
            // from profile P1 at the folders given by -p and -path, whatever case the command name
            // is typed in.
            _sandbox.MakeTarget();
            Assert.Equal(0, _sandbox.Run("c", "t2", "P1", "-p=" + Path.Combine(_sandbox.Root, "a", "t2")).ExitCode);
            Assert.Equal(0, _sandbox.Run("CREATE", "t3", "P1", "-path=" + Path.Combine(_sandbox.Root, "b", "t3")).ExitCode);
            Assert.True(File.Exists(Path.Combine(_sandbox.Root, "a", "t2", "Target.xml")));
            Assert.True(File.Exists(Path.Combine(_sandbox.Root, "b", "t3", "Target.xml")));

            // With one device listed, -s/-Sim and -nh/-NoHeaders print only t1 with no header,
            // while -Physical prints the device's unique id, not its name d1.
            _sandbox.Write("devices.txt", "d1 IMEI-1 yes Enabled Enabled 2027-06-30T09:05:00\n");
            Assert.Equal("t1\n", _sandbox.Run("lt", "-s", "-nh").Output);
            Assert.Equal("t1\n", _sandbox.Run("lt", "-Sim", "-NoHeaders").Output);
            Assert.Equal("IMEI-1\n", _sandbox.Run("lt", "-Physical").Output);
        }
    }
}
