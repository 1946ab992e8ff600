/*
 * Checks the commands that manage target folders: listing profiles and targets, creating a target
 * from a profile and its platform's files, locating it, copying to and from it, removing within it
 * and deleting it. Each test starts from an empty Sandbox and builds only what it needs with
 * MakeProfile, MakeTarget and Write. It then runs commands and inspects both their output and the
 * files left under the sandbox's targets folder. Paths starting with fs:/ are expected under the
 * target's fs folder. Failures are expected to exit with 255 and leave nothing half made.
 */
using System.IO;
using Xunit;

namespace TM.Tests
{
    public class TargetRepositoryTests : System.IDisposable
    {
        /// <summary>
        /// No constructor makes a target here; tests that need t1 call MakeTarget themselves.
        /// </summary>
        private Sandbox _sandbox = new Sandbox();

        public void Dispose()
        {
            _sandbox.Dispose();
        }

        /// <summary>
        /// Builds a path inside t1's folder under the sandbox's targets folder; the target need not
        /// exist yet.
        /// </summary>
        private string TargetFile(string relativePath)
        {
            return Path.Combine(_sandbox.Targets, "t1", relativePath);
        }

        [Fact]
        public void ListProfilesPrintsOneNameALine()
        {
            // With no profiles the output is empty, with no header.
            Assert.Equal(string.Empty, _sandbox.Run("ListProfiles").Output);
            _sandbox.MakeProfile("P2", "Base");
            _sandbox.MakeProfile("P1", "Base");
            // P2 is made before P1, yet P1 prints first, so names come out sorted, each ending
            // with a newline.
            Assert.Equal("P1\nP2\n", _sandbox.Run("lp").Output);
        }

        [Fact]
        public void CreateCopiesTheProfilesFilesAndListsTheTarget()
        {
            // Files go into the Base platform folder, and the profile names which of them get
            // copied, by path relative to that folder.
            _sandbox.Write("profiles/Platforms/Base/fs/apps/16/16.mod", "applet");
            _sandbox.Write("profiles/Platforms/Base/readme.txt", "text");
            _sandbox.MakeProfile("P1", "Base", "fs/apps/16", "readme.txt");

            Result result = _sandbox.Run("create", "t1", "P1");
            Assert.Equal(0, result.ExitCode);
            // A copied folder is reported by its relative path, and its files keep the same
            // relative paths inside the target.
            Assert.Contains("Copied fs/apps/16", result.Output);
            Assert.Contains("Target \"t1\" created successfully.", result.Output);
            Assert.Equal("applet", File.ReadAllText(TargetFile("fs/apps/16/16.mod")));
            Assert.Equal("text", File.ReadAllText(TargetFile("readme.txt")));

            Assert.Equal("Simulation Targets:\nt1\n", _sandbox.Run("ListTargets").Output);
            // Adding -s and -nh drops the header line and leaves only the name.
            Assert.Equal("t1\n", _sandbox.Run("lt", "-s", "-nh").Output);
        }

        [Fact]
        public void TargetDirectoryFindsTheTargetByNameOrPath()
        {
            _sandbox.MakeTarget();
            string folder = Path.Combine(_sandbox.Targets, "t1");
            Assert.Equal(folder + "\n", _sandbox.Run("TargetDirectory", "t1").Output);
            // A relative path to the target folder finds the same folder as its name; an unknown
            // name exits with 255.
            Assert.Equal(folder + "\n", _sandbox.Run("td", "targets/t1", "-s").Output);
            Assert.Equal(255, _sandbox.Run("td", "nosuch").ExitCode);
        }

        [Fact]
        public void CreateFailsBeforeMakingAnything()
        {
            _sandbox.Write("profiles/Platforms/Base/a.txt", "a");
            // P1 names b.txt, which the Base platform lacks, while P2 names only a.txt, which
            // exists.
            _sandbox.MakeProfile("P1", "Base", "a.txt", "b.txt");
            _sandbox.MakeProfile("P2", "Base", "a.txt");

            Assert.Contains("Error: Profile \"Nope\" does not exist.", _sandbox.Run("c", "t1", "Nope").Output);
            Result missingFile = _sandbox.Run("c", "t1", "P1");
            Assert.Equal(255, missingFile.ExitCode);
            Assert.Contains("Missing Files:\n    b.txt", missingFile.Output);
            // The missing-file check runs before the target folder is made, so a failed create
            // leaves no t1 folder behind.
            Assert.False(Directory.Exists(Path.Combine(_sandbox.Targets, "t1")));

            Assert.Equal(0, _sandbox.Run("c", "t1", "P2").ExitCode);
            Assert.Contains("A target named \"t1\" already exists.", _sandbox.Run("c", "t1", "P2").Output);
            // A name with a slash and an empty name are both rejected, and a -path that points at
            // the non-empty targets folder is refused.
            Assert.Contains("\"a/b\" is not a valid target name.", _sandbox.Run("c", "a/b", "P2").Output);
            Assert.Contains("The target name must not be empty.", _sandbox.Run("c", "", "P2").Output);
            Assert.Contains("is not a new or empty folder", _sandbox.Run("c", "t2", "P2", "-path=" + _sandbox.Targets).Output);

            // Deleting the Platforms folder leaves P2's platform Base missing, which is reported
            // as a missing platform with exit code 255.
            Directory.Delete(Path.Combine(_sandbox.Profiles, "Platforms"), true);
            Result noPlatform = _sandbox.Run("c", "t3", "P2");
            Assert.Equal(255, noPlatform.ExitCode);
            Assert.Contains("Missing Platforms:\n    Base", noPlatform.Output);
        }

        [Fact]
        public void CreateAsksForAnotherPlatformAndRetries()
        {
            _sandbox.Write("profiles/Platforms/Base/a.txt", "a");
            _sandbox.Write("profiles/Platforms/Empty/readme.txt", "r");
            // P1 names platform Gone, which has no folder, so create lists the existing platforms
            // and reads a choice from standard input.
            _sandbox.MakeProfile("P1", "Gone", "a.txt");

            Result wrong = _sandbox.RunWithInput("Empty\n", "c", "t1", "P1");
            // Empty lacks a.txt, so choosing it fails with 255 and creates nothing.
            Assert.Contains("Please Select one of the following Platforms: \nBase\nEmpty\n", wrong.Output);
            Assert.Contains("the platform selected doesn't match the profile", wrong.Output);
            Assert.DoesNotContain("created successfully", wrong.Output);
            Assert.Equal(255, wrong.ExitCode);

            // The chosen platform is written into P1.xml even though the create failed, so the
            // profile is made again before each retry.
            Assert.Contains("<Platform>Empty</Platform>", File.ReadAllText(Path.Combine(_sandbox.Profiles, "P1.xml")));
            _sandbox.MakeProfile("P1", "Gone", "a.txt");
            Result right = _sandbox.RunWithInput("Base\n", "c", "t1", "P1");
            Assert.Equal(0, right.ExitCode);
            Assert.Contains("Target \"t1\" created successfully.", right.Output);
            Assert.True(File.Exists(Path.Combine(_sandbox.Targets, "t1", "a.txt")));

            _sandbox.MakeProfile("P1", "Gone", "a.txt");
            // With -path, a relative path is taken from the sandbox root, not from the targets
            // folder.
            Assert.Equal(0, _sandbox.RunWithInput("Base\n", "c", "t2", "P1", "-path=elsewhere/t2").ExitCode);
            Assert.True(File.Exists(Path.Combine(_sandbox.Root, "elsewhere", "t2", "a.txt")));
        }

        [Fact]
        public void CopyMapsFsPathsBothWays()
        {
            _sandbox.MakeTarget();
            string host = _sandbox.Write("host.txt", "one");
            _sandbox.Write("tree/sub/b.txt", "b");

            // fs:/ names a path under the target's fs folder, and the prefix matches in either
            // case; a relative host path such as back.txt is taken from the sandbox root.
            Assert.Equal(0, _sandbox.Run("copy", "t1", host, "fs:/docs/a.txt").ExitCode);
            Assert.Equal(0, _sandbox.Run("cp", "t1", "FS:/docs/a.txt", "back.txt").ExitCode);
            Assert.Equal("one", File.ReadAllText(Path.Combine(_sandbox.Root, "back.txt")));
            // Copying a folder copies its whole tree, subfolders included.
            Assert.Equal(0, _sandbox.Run("cp", "t1", "tree", "fs:/tree").ExitCode);
            Assert.Equal("b", File.ReadAllText(TargetFile("fs/tree/sub/b.txt")));
            // A destination ending in /. keeps the source file's name inside that folder.
            Assert.Equal(0, _sandbox.Run("cp", "t1", host, "fs:/keep/.").ExitCode);
            Assert.True(File.Exists(TargetFile("fs/keep/host.txt")));

            Result missing = _sandbox.Run("cp", "t1", "nothere.txt", "fs:/x");
            Assert.Equal(255, missing.ExitCode);
            // A missing source exits with 255 and quotes the path as it was given.
            Assert.Contains("Unable to copy file.\nUnable to find \"nothere.txt\"", missing.Output);
        }

        [Fact]
        public void CopyOverwritesOnlyWithOverwrite()
        {
            _sandbox.MakeTarget();
            string host = _sandbox.Write("host.txt", "new");
            _sandbox.Write("tree/a.txt", "new");
            File.WriteAllText(TargetFile("fs/a.txt"), "old");
            // The existing file is read-only, and -o still replaces it further down.
            File.SetAttributes(TargetFile("fs/a.txt"), FileAttributes.ReadOnly);
            Directory.CreateDirectory(TargetFile("fs/tree"));
            File.WriteAllText(TargetFile("fs/tree/a.txt"), "old");

            // Without the overwrite option, copying a file or a tree onto existing files exits
            // with 255 and leaves the old content.
            Assert.Equal(255, _sandbox.Run("cp", "t1", host, "fs:/a.txt").ExitCode);
            Assert.Equal(255, _sandbox.Run("cp", "t1", "tree", "fs:/tree").ExitCode);
            Assert.Equal("old", File.ReadAllText(TargetFile("fs/a.txt")));

            Assert.Equal(0, _sandbox.Run("cp", "t1", host, "fs:/a.txt", "-o").ExitCode);
            // Both -o and -Overwrite allow existing files to be replaced.
            Assert.Equal(0, _sandbox.Run("cp", "t1", "tree", "fs:/tree", "-Overwrite").ExitCode);
            Assert.Equal("new", File.ReadAllText(TargetFile("fs/a.txt")));
            Assert.Equal("new", File.ReadAllText(TargetFile("fs/tree/a.txt")));
        }

        [Fact]
        public void RemoveDeletesFilesAndTrees()
        {
            _sandbox.MakeTarget();
            File.WriteAllText(TargetFile("fs/a.txt"), "a");
            File.SetAttributes(TargetFile("fs/a.txt"), FileAttributes.ReadOnly);

            // With -f a read-only file is removed; fs:/apps is a folder, and rm deletes the whole
            // folder.
            Assert.Equal(0, _sandbox.Run("remove", "t1", "fs:/a.txt", "-f").ExitCode);
            Assert.False(File.Exists(TargetFile("fs/a.txt")));
            Assert.Equal(0, _sandbox.Run("rm", "t1", "fs:/apps").ExitCode);
            Assert.False(Directory.Exists(TargetFile("fs/apps")));

            Result missing = _sandbox.Run("rm", "t1", "fs:/apps");
            Assert.Equal(255, missing.ExitCode);
            // Removing something already gone exits with 255 and quotes the fs:/ path as given.
            Assert.Contains("Unable to remove file.\nUnable to find \"fs:/apps\"", missing.Output);
        }

        [Fact]
        public void DeleteRemovesTheTargetByNameOrPath()
        {
            _sandbox.MakeTarget();
            // Create with P1 succeeds after MakeTarget alone, so P1 exists here; -p=elsewhere/t2
            // puts t2 outside the targets folder.
            Assert.Equal(0, _sandbox.Run("c", "t2", "P1", "-p=elsewhere/t2").ExitCode);

            Assert.Equal(0, _sandbox.Run("delete", "t1").ExitCode);
            // A target outside the targets folder is deleted by its full path.
            Assert.Equal(0, _sandbox.Run("d", Path.Combine(_sandbox.Root, "elsewhere", "t2")).ExitCode);
            Assert.False(Directory.Exists(Path.Combine(_sandbox.Targets, "t1")));
            Assert.False(Directory.Exists(Path.Combine(_sandbox.Root, "elsewhere", "t2")));

            Result missing = _sandbox.Run("d", "t1");
            Assert.Equal(255, missing.ExitCode);
            // Deleting a target that no longer exists exits with 255 and names it.
            Assert.Contains("Target \"t1\" does not exist.", missing.Output);
        }
    }
}
