/*
 * Runs the built TM executable end to end, one Sandbox per test: its constructor creates target
 * t1, and disposal kills leftover SimTargetExecutor processes and deletes the folder. Each test
 * calls TM commands by full name or short alias (s, k, w, gpi, lt, kcm), then checks exit codes,
 * printed text and the simulator log. Process IDs that GetProcessId prints tie TM's view to real
 * OS processes, which tests look up, pause or plant in Target.xml.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TM.Tests
{
    public class LifecycleTests : IDisposable
    {
        private Sandbox _sandbox = new Sandbox();

        public LifecycleTests()
        {
            _sandbox.MakeTarget();
        }

        public void Dispose()
        {
            _sandbox.Dispose();
        }

        private int ProcessIdOf(Result result)
        {
            // Takes the text after the five-character marker, then cuts it at ')': output "t1
            // (PID=4242)" gives "4242)", then 4242.
            string pid = result.Output.Substring(result.Output.IndexOf("(PID=") + 5);
            return int.Parse(pid.Substring(0, pid.IndexOf(')')));
        }

        [Fact]
        public void StartWaitListAndKill()
        {
            Result start = _sandbox.Run("start", "t1", "-w", "-t=20000", "-args=a b");
            Assert.Equal(0, start.ExitCode);
            Assert.Contains("Target fully initialized", start.Output);
            // The arguments "a b" reach the simulator after a leading -r.
            Assert.Contains("with arguments: -r a b", _sandbox.SimulatorLog);

            Result pid = _sandbox.Run("GetProcessId", "t1");
            Assert.Equal("SimTargetExecutor", Process.GetProcessById(ProcessIdOf(pid)).ProcessName);
            // ListTargets -c prints a heading plus the same line GetProcessId gives, and -s leaves
            // the heading out.
            Assert.Equal("Simulation Targets:\n" + pid.Output, _sandbox.Run("ListTargets", "-c").Output);
            Assert.Equal(pid.Output, _sandbox.Run("lt", "-s", "-c").Output);
            Assert.Contains("Target fully initialized", _sandbox.Run("w", "t1", "-t=5000").Output);

            Result kill = _sandbox.Run("k", "t1", "-t=5000");
            Assert.Equal(0, kill.ExitCode);
            Assert.Contains("Target shut down.", kill.Output);
            Assert.Contains("ShutDown", _sandbox.SimulatorLog);
            Assert.Contains("Target \"t1\" is not running.", _sandbox.Run("gpi", "t1").Output);
            // Once t1 is killed, the -c listing is empty, heading included.
            Assert.Equal(string.Empty, _sandbox.Run("lt", "-c").Output);
        }

        [Fact]
        public void KillEndsASimulatorThatDoesNotAnswer()
        {
            Assert.Equal(0, _sandbox.Run("s", "t1").ExitCode);
            Process simulator = Process.GetProcessById(ProcessIdOf(_sandbox.Run("gpi", "t1")));
            // SIGSTOP freezes the simulator so it cannot answer the shutdown request, which pushes
            // kill past its 1000 ms timeout to killing the process.
            Process.Start("kill", "-STOP " + simulator.Id).WaitForExit();

            Result kill = _sandbox.Run("kill", "t1", "-timeout=1000");
            Assert.Contains("The target does not answer.", kill.Output);
            Assert.Contains("Target process killed.", kill.Output);
            // The Process object was taken before kill, so this waits on the real simulator
            // ending.
            Assert.True(simulator.WaitForExit(5000));
        }

        [Fact]
        public void WaitTimesOutOnATargetNotStarted()
        {
            Result wait = _sandbox.Run("wait", "t1", "-t=500");
            // 255 is the exit code these tests see for a failed command.
            Assert.Equal(255, wait.ExitCode);
            Assert.Contains("Target failed to initialize within 500 ms", wait.Output);
        }

        [Fact]
        public void MistakesAreReported()
        {
            Assert.Contains("Target \"nosuch\" does not exist.", _sandbox.Run("start", "nosuch").Output);
            Result badTimeout = _sandbox.Run("start", "t1", "-t=abc");
            Assert.Equal(255, badTimeout.ExitCode);
            Assert.Contains("Timeout value \"abc\" is not a valid integer", badTimeout.Output);
            Assert.Contains("Must specify a target.", _sandbox.Run("kill").Output);

            Assert.Equal(0, _sandbox.Run("s", "t1").ExitCode);
            Assert.Contains("Target \"t1\" is already running.", _sandbox.Run("s", "t1").Output);
            Assert.Contains("is running; stop it first.", _sandbox.Run("delete", "t1").Output);
        }

        [Fact]
        public void ADeadOrReusedProcessIdReadsAsNotRunning()
        {
            string targetFile = Path.Combine(_sandbox.Targets, "t1", "Target.xml");
            // Adds a placeholder ProcessId and port so the file claims t1 is running.
            string recorded = File.ReadAllText(targetFile).Replace("</Target>", "<ProcessId>{0}</ProcessId><Port>1</Port></Target>");

            // This test process is alive but is not the simulator, so the recorded ID must count
            // as reused.
            File.WriteAllText(targetFile, string.Format(recorded, Environment.ProcessId));
            Assert.Contains("Target \"t1\" is not running.", _sandbox.Run("gpi", "t1").Output);

            // true exits at once, leaving an ID that belongs to a dead process.
            Process exited = Process.Start("true");
            exited.WaitForExit();
            File.WriteAllText(targetFile, string.Format(recorded, exited.Id));
            Assert.Contains("Target \"t1\" is not running.", _sandbox.Run("gpi", "t1").Output);
            // Without -c, lt still lists the stopped target under the heading.
            Assert.Equal("Simulation Targets:\nt1\n", _sandbox.Run("lt").Output);
        }

        [Fact]
        public void KillConnectionMonitorEndsThatProcess()
        {
            string monitorPath = Path.Combine(_sandbox.Root, "ConnectionMonitor");
            // A copy of sleep named ConnectionMonitor gives a process with that name that stays
            // alive for 60 seconds.
            File.Copy("/bin/sleep", monitorPath);
            Process monitor = Process.Start(monitorPath, "60");

            Assert.Contains("Killed ConnectionMonitor (process ID " + monitor.Id + ")", _sandbox.Run("kcm").Output);
            Assert.True(monitor.HasExited);
            // A second call finds no such process.
            Assert.Contains("ConnectionMonitor is not running.", _sandbox.Run("KillConnectionMonitor").Output);
        }
    }
}
