/*
 * Drives the command-line tool against a simulated target t1 that the constructor creates and
 * starts before every test, then checks exit codes, printed output and the simulator's log. xUnit
 * makes a new instance for each test, so every test gets a fresh Sandbox, and Dispose releases it
 * afterwards. Run executes a command to completion. Begin leaves a process running, so a test can
 * check that a waiting command stays blocked until a later Run ends the applet or program; Finish
 * then collects that process's output.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace TM.Tests
{
    public class RunningTargetTests : IDisposable
    {
        /// <summary>
        /// A new instance per test gives each test its own sandbox, so no target state carries over
        /// between tests.
        /// </summary>
        private Sandbox _sandbox = new Sandbox();

        public RunningTargetTests()
        {
            _sandbox.MakeTarget();
            // Starting t1 here means every test begins with a running target; a non-zero exit
            // fails the test before its body runs.
            Assert.Equal(0, _sandbox.Run("start", "t1", "-w").ExitCode);
        }

        public void Dispose()
        {
            _sandbox.Dispose();
        }

        /// <summary>
        /// Waits for a TM started with Begin and gives what it printed.
        /// </summary>
        private static string Finish(Process process)
        {
            // Reading all standard output before waiting keeps a child from blocking on a full
            // output pipe while the test waits for it; ReadToEnd returns only when the process
            // closes its output.
            string output = process.StandardOutput.ReadToEnd();
            // The 20-second limit turns a process that never exits into a failed assertion instead
            // of a hung test run.
            Assert.True(process.WaitForExit(20000));
            return output;
        }

        [Fact]
        public void AppletStartsRunsAndStops()
        {
            Assert.Contains("Applet \"16\" started.", _sandbox.Run("StartApp", "t1", "16").Output);
            // 0x10 is hex for 16, so this queries the applet started above, and the message echoes
            // the number in the form it was given.
            Assert.Contains("Applet 0x10 is running.", _sandbox.Run("gas", "t1", "0x10").Output);

            Result stop = _sandbox.Run("StopApp", "t1", "16");
            Assert.Equal(0, stop.ExitCode);
            Assert.Contains("StopApplet 16 returned True.", stop.Output);
            Result status = _sandbox.Run("GetAppStatus", "t1", "16");
            // After the stop, the status query exits with 1 but stopping again still exits with 0,
            // so only the status query treats not running as a failure.
            Assert.Equal(1, status.ExitCode);
            Assert.Contains("Applet 16 is not running.", status.Output);
            Result again = _sandbox.Run("ka", "t1", "0x10");
            Assert.Equal(0, again.ExitCode);
            Assert.Contains("Applet 0x10 is not running.", again.Output);
        }

        [Fact]
        public void AppletArgumentsReachTheSimulator()
        {
            Result start = _sandbox.Run("sa", "t1", "0x10", "-args=a b");
            Assert.Contains("Applet \"0x10\" started. Args=\"a b\"", start.Output);
            // The simulator log gets the clsid as decimal 16 and the -args value unchanged, spaces
            // included.
            Assert.Contains("StartApplet 16 args \"a b\": started", _sandbox.SimulatorLog);
        }

        [Fact]
        public void ProgramStartsRunsAndEnds()
        {
            Result start = _sandbox.Run("sa", "t1", "hello", "-p");
            Assert.Equal(0, start.ExitCode);
            // Starting a program prints Result=1, and 1 is the id the later status and end
            // commands use.
            Assert.Contains("Program \"hello\" started.Result=1", start.Output);
            Assert.Contains("Program \"1\" is running.", _sandbox.Run("gas", "t1", "1", "-p").Output);

            Assert.Contains("EndProgram \"1\" returned True.", _sandbox.Run("ka", "t1", "1", "-Program").Output);
            Assert.Contains("Program \"1\" is not running.", _sandbox.Run("gas", "t1", "1", "-p").Output);
            // Ending a program that has already ended prints the not-running message.
            Assert.Contains("Program \"1\" is not running.", _sandbox.Run("ka", "t1", "1", "-p").Output);
        }

        [Fact]
        public void StartAppWaitEndsWhenTheAppletIsStopped()
        {
            Process waiting = _sandbox.Begin("sa", "t1", "16", "-w");
            // The six-second pause shows that a -w start keeps waiting after the applet has
            // started, instead of returning.
            System.Threading.Thread.Sleep(6000);
            Assert.False(waiting.HasExited);
            Assert.Equal(0, _sandbox.Run("ka", "t1", "16").ExitCode);
            // The stop ends the wait, and the waiting process then reports a return value of 0.
            Assert.Contains("returnvalue = 0", Finish(waiting));
        }

        [Fact]
        public void GetAppStatusWaitsForTheAppletAndTheProgramToEnd()
        {
            Assert.Equal(0, _sandbox.Run("sa", "t1", "16").ExitCode);
            Assert.Equal(0, _sandbox.Run("sa", "t1", "hello", "-p").ExitCode);
            // A module file for 17 makes a second applet startable, so stopping it can show that a
            // wait on 16 ignores other applets.
            _sandbox.Write("targets/t1/fs/apps/17/17.mod", "applet");
            Assert.Equal(0, _sandbox.Run("sa", "t1", "17").ExitCode);
            Process applet = _sandbox.Begin("gas", "t1", "16", "-w");
            Process program = _sandbox.Begin("gas", "t1", "1", "-p", "-Wait");
            // The pause lets both waiting processes connect before the connected-apps list is
            // read.
            System.Threading.Thread.Sleep(2000);

            Result connected = _sandbox.Run("GetConnectedApps", "t1");
            Assert.Contains("TM (PID=" + applet.Id + ")", connected.Output);
            Assert.Contains("TM (PID=" + program.Id + ")", connected.Output);
            // Each waiting process is listed by its own PID, and gca without a target name prints
            // the same list.
            Assert.Equal(connected.Output, _sandbox.Run("gca").Output);

            Assert.Equal(0, _sandbox.Run("ka", "t1", "17").ExitCode);
            System.Threading.Thread.Sleep(1000);
            // Stopping applet 17 must leave the wait on 16 running.
            Assert.False(applet.HasExited);
            Assert.Equal(0, _sandbox.Run("ka", "t1", "16").ExitCode);
            Assert.Contains("Waiting for Applet to end...done.", Finish(applet));
            Assert.False(program.HasExited);
            Assert.Equal(0, _sandbox.Run("ka", "t1", "1", "-p").ExitCode);
            Assert.Contains("done.", Finish(program));
            // Once both waits have ended, no connected apps remain, so the output is empty.
            Assert.Equal(string.Empty, _sandbox.Run("gca", "t1").Output);
        }

        [Fact]
        public void EventAndInvokeStringsReachTheSimulator()
        {
            Assert.Equal(0, _sandbox.Run("SendSimEventString", "t1", "0x10", "some text").ExitCode);
            // 0x1234 is 4660 in decimal, as the log line below shows; the 7 8 call passes no
            // string and reaches the simulator as an empty one.
            Assert.Equal(0, _sandbox.Run("sis", "t1", "0x1234", "5", "a b").ExitCode);
            Assert.Equal(0, _sandbox.Run("SendInvokeString", "t1", "7", "8").ExitCode);
            Assert.Contains("SimEventString code 16 string \"some text\"", _sandbox.SimulatorLog);
            Assert.Contains("InvokeProxy class 4660 method 5 string \"a b\"", _sandbox.SimulatorLog);
            Assert.Contains("InvokeProxy class 7 method 8 string \"\"", _sandbox.SimulatorLog);
            // A method id that is not an integer is rejected with a message.
            Assert.Contains("methodId is not an integer string", _sandbox.Run("sis", "t1", "7", "x").Output);
        }

        [Fact]
        public void InstallNamesThePackageAndTheCollection()
        {
            Result install = _sandbox.Run("install", "t1", "pkg.zip", "-c=dest");
            Assert.Equal(0, install.ExitCode);
            Assert.Contains("Installing Package file \"pkg.zip\" with \"dest\"", install.Output);
            // Without a package path the command prints a usage error that names both required
            // arguments.
            Assert.Contains("TargetNameOrPath and PackagePath must be specified", _sandbox.Run("i", "t1").Output);
        }

        [Fact]
        public void MistakesAreReported()
        {
            Result notNumber = _sandbox.Run("sa", "t1", "zz");
            Assert.Equal(1, notNumber.ExitCode);
            Assert.Contains("clsid is not an integer string, hex string must have 0x", notNumber.Output);
            Assert.Contains("Unable to start Applet 17", _sandbox.Run("sa", "t1", "17").Output);
            // Even a purely numeric timeout is rejected once it is as large as 99999999999.
            Assert.Contains("Timeout value \"99999999999\" is not a valid integer", _sandbox.Run("sa", "t1", "16", "-t=99999999999").Output);
            Result noProgram = _sandbox.Run("sa", "t1", "nothere", "-p");
            Assert.Equal(1, noProgram.ExitCode);
            // A program that cannot be found prints Result=0 and exits with 1, against Result=1
            // for one that started.
            Assert.Contains("Result=0", noProgram.Output);

            // After kill, commands that need the target running exit with 255 and say that it is
            // not running.
            Assert.Equal(0, _sandbox.Run("kill", "t1").ExitCode);
            Result notRunning = _sandbox.Run("sa", "t1", "16");
            Assert.Equal(255, notRunning.ExitCode);
            Assert.Contains("The target \"t1\" is not running.", notRunning.Output);
            Assert.Equal(255, _sandbox.Run("gca", "t1").ExitCode);
        }
    }
}
