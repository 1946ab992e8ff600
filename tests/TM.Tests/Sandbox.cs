using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TM.Tests
{
    /// <summary>
    /// What one run of TM printed and returned.
    /// </summary>
    public class Result
    {
        public int ExitCode;
        public string Output;
    }

    /// <summary>
    /// A fresh folder with its own targets and profiles, and the settings beside the built TM
    /// pointed at it. Runs TM as a process, as a user would; on disposal ends every simulator
    /// that is still running.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public static readonly string TMPath = Path.Combine(AppContext.BaseDirectory, "TM");

        public Sandbox()
        {
            Root = Path.Combine(Path.GetTempPath(), "tm-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Settings.xml"),
                "<Settings><TargetsRepositoryPath>" + Targets + "</TargetsRepositoryPath><ProfilesRepositoryPath>" + Profiles + "</ProfilesRepositoryPath></Settings>");
            Devices = Path.Combine(Root, "devices.txt");
        }

        public string Root { get; private set; }
        public string Targets { get { return Path.Combine(Root, "targets"); } }
        public string Profiles { get { return Path.Combine(Root, "profiles"); } }

        /// <summary>
        /// The devices file that TM_DEVICES names in every run.
        /// </summary>
        public string Devices { get; set; }

        public Result Run(params string[] args)
        {
            return RunWithInput(null, args);
        }

        public Result RunWithInput(string input, params string[] args)
        {
            using (Process process = Begin(args))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                }
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Result() { ExitCode = process.ExitCode, Output = output };
            }
        }

        /// <summary>
        /// Starts TM without waiting for it, for the commands that wait for something.
        /// </summary>
        public Process Begin(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(TMPath);
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            startInfo.WorkingDirectory = Root;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.Environment["TM_DEVICES"] = Devices;
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Writes a file below the sandbox, making its folders.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A profile for the platform, taking the given platform files.
        /// </summary>
        public void MakeProfile(string name, string platform, params string[] files)
        {
            string items = string.Empty;
            foreach (string file in files)
            {
                items += "<File>" + file + "</File>";
            }
            Write("profiles/" + name + ".xml", "<DeviceProfile><Platform>" + platform + "</Platform><Files>" + items + "</Files></DeviceProfile>");
        }

        /// <summary>
        /// Target t1 from platform Base, whose fs/apps/ holds applet 16 and program hello.
        /// </summary>
        public void MakeTarget()
        {
            Write("profiles/Platforms/Base/fs/apps/16/16.mod", "applet");
            Write("profiles/Platforms/Base/fs/apps/hello", "program");
            MakeProfile("P1", "Base", "fs/apps");
            Assert.Equal(0, Run("create", "t1", "P1").ExitCode);
        }

        public string SimulatorLog
        {
            get { return File.ReadAllText(Path.Combine(Targets, "t1", "Simulator.log")); }
        }

        public void Dispose()
        {
            foreach (Process process in Process.GetProcessesByName("SimTargetExecutor"))
            {
                process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(Root, true);
        }
    }
}
