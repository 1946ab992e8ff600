using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Common.FileSystemUtilities;
using ProfileManagement.Core;

namespace SimTargetManagement.Core
{
    /// <summary>
    /// A simulation target: a folder holding Target.xml and fs/, the target's file system. While
    /// its simulator runs, Target.xml also holds the simulator's process id and port.
    /// </summary>
    public class SimTarget
    {
        private const string TargetFileName = "Target.xml";
        private const string SimulatorProcessName = "SimTargetExecutor";

        private string _profile;
        private string _platform;
        private int _processId = -1;
        private int _port;
        private SimulatorConnection _connection;
        private TargetController _targetController;

        private SimTarget(string directoryPath)
        {
            DirectoryPath = Path.GetFullPath(directoryPath);
            _targetController = new TargetController(this);
        }

        public string Name { get; private set; }

        public string DirectoryPath { get; private set; }

        public TargetController TargetController
        {
            get { return _targetController; }
        }

        /// <summary>
        /// Status messages of ShutDown and Kill.
        /// </summary>
        public event GenericMessageEventHandler StatusUpdated;

        /// <summary>
        /// Properties pushed by the running simulator, such as an applet that stopped. Raised off
        /// the thread that reads the connection.
        /// </summary>
        public event PluginPropertyUpdateEventHandler PluginPropertyUpdateReceived;

        internal static bool IsTargetDirectory(string path)
        {
            return File.Exists(Path.Combine(path, TargetFileName));
        }

        internal static SimTarget Load(string directoryPath)
        {
            SimTarget target = new SimTarget(directoryPath);
            XElement root = XElement.Load(Path.Combine(directoryPath, TargetFileName));
            target.Name = (string)root.Element("Name");
            target._profile = (string)root.Element("Profile");
            target._platform = (string)root.Element("Platform");
            target._processId = (int?)root.Element("ProcessId") ?? -1;
            target._port = (int?)root.Element("Port") ?? 0;
            return target;
        }

        internal static SimTarget Create(string directoryPath, string name, DeviceProfile profile)
        {
            SimTarget target = new SimTarget(directoryPath);
            target.Name = name;
            target._profile = profile.Name;
            target._platform = profile.Platform;
            target.Save();
            return target;
        }

        private void Save()
        {
            XElement root = new XElement("Target",
                new XElement("Name", Name),
                new XElement("Profile", _profile),
                new XElement("Platform", _platform));
            if (_processId != -1)
            {
                root.Add(new XElement("ProcessId", _processId), new XElement("Port", _port));
            }
            root.Save(Path.Combine(DirectoryPath, TargetFileName));
        }

        /// <summary>
        /// Removes the target's folder; refused while the target runs.
        /// </summary>
        public void Delete()
        {
            if (ProcessId != -1)
            {
                throw new InvalidOperationException(string.Format("Target \"{0}\" is running; stop it first.", Name));
            }
            FileSystem.SetFileAttributes(DirectoryPath, true, FileAttributes.Normal);
            FileSystem.DeleteDirectory(DirectoryPath);
        }

        /// <summary>
        /// The recorded simulator process id while that process lives and is the simulator,
        /// else -1.
        /// </summary>
        public int ProcessId
        {
            get
            {
                if (_processId <= 0)
                {
                    return -1;
                }
                try
                {
                    using (Process process = Process.GetProcessById(_processId))
                    {
                        return !process.HasExited && process.ProcessName == SimulatorProcessName ? _processId : -1;
                    }
                }
                catch (ArgumentException)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Starts the simulator from TM's own folder on a free loopback port, records it in
        /// Target.xml, and returns true once it accepts a connection within the timeout.
        /// </summary>
        public bool Start(int timeout, string args)
        {
            if (ProcessId != -1)
            {
                throw new InvalidOperationException(string.Format("Target \"{0}\" is already running.", Name));
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string executable = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? SimulatorProcessName + ".exe" : SimulatorProcessName);
            ProcessStartInfo startInfo = new ProcessStartInfo(executable, string.Format("\"{0}\" {1} {2}", DirectoryPath, port, args));
            startInfo.UseShellExecute = false;
            // The simulator gets streams of its own, so that it holds none of TM's open after TM
            // exits.
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                _processId = process.Id;
                _port = port;
                Save();
            }

            SimulatorConnection connection = SimulatorConnection.Open(_port, timeout);
            if (connection == null)
            {
                return false;
            }
            connection.Close(timeout);
            return true;
        }

        /// <summary>
        /// Polls until the simulator runs, answers and reports itself initialized (true), or the
        /// timeout passes (false).
        /// </summary>
        public bool WaitForInitializationToComplete(int timeout)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            while (DateTime.Now < deadline)
            {
                if (ProcessId != -1)
                {
                    SimulatorConnection connection = SimulatorConnection.Open(_port, (int)(deadline - DateTime.Now).TotalMilliseconds);
                    if (connection != null)
                    {
                        try
                        {
                            if (connection.Request("STATUS")[0] == "INITIALIZED")
                            {
                                return true;
                            }
                        }
                        finally
                        {
                            connection.Close(1000);
                        }
                    }
                }
                Thread.Sleep(250);
            }
            return false;
        }

        /// <summary>
        /// Asks the simulator to exit and waits for it; false when it is still running after the
        /// timeout.
        /// </summary>
        public bool ShutDown(int timeout)
        {
            int processId = ProcessId;
            if (processId == -1)
            {
                OnStatusUpdated(string.Format("Target \"{0}\" is not running.", Name));
                return true;
            }

            OnStatusUpdated(string.Format("Shutting down target \"{0}\" (process ID {1})...", Name, processId));
            SimulatorConnection connection = SimulatorConnection.Open(_port, timeout);
            if (connection == null)
            {
                OnStatusUpdated("The target does not answer.");
                return false;
            }
            connection.Request("SHUTDOWN");
            connection.Close(timeout);
            using (Process process = Process.GetProcessById(processId))
            {
                if (!process.WaitForExit(timeout))
                {
                    OnStatusUpdated("The target did not shut down in time.");
                    return false;
                }
            }
            ClearProcess();
            OnStatusUpdated("Target shut down.");
            return true;
        }

        /// <summary>
        /// Ends the simulator process and waits for it to exit.
        /// </summary>
        public void Kill(int timeout)
        {
            int processId = ProcessId;
            if (processId == -1)
            {
                OnStatusUpdated(string.Format("Target \"{0}\" is not running.", Name));
                return;
            }

            OnStatusUpdated(string.Format("Killing target process {0}...", processId));
            using (Process process = Process.GetProcessById(processId))
            {
                process.Kill();
                process.WaitForExit(timeout);
            }
            ClearProcess();
            OnStatusUpdated("Target process killed.");
        }

        private void ClearProcess()
        {
            _processId = -1;
            Save();
        }

        private void OnStatusUpdated(string message)
        {
            if (StatusUpdated != null)
            {
                StatusUpdated(this, new GenericMessageEventArgs(message));
            }
        }

        /// <summary>
        /// Opens the connection that the applet, program and controller calls go over.
        /// </summary>
        public bool ConnectToRunningTarget(int timeout)
        {
            if (ProcessId == -1)
            {
                return false;
            }
            _connection = SimulatorConnection.Open(_port, timeout);
            if (_connection == null)
            {
                return false;
            }
            _connection.EventReceived += ConnectionEventReceived;
            return true;
        }

        public void Disconnect(int timeout)
        {
            if (_connection != null)
            {
                _connection.Close(timeout);
                _connection = null;
            }
        }

        private void ConnectionEventReceived(string[] fields)
        {
            if (PluginPropertyUpdateReceived != null)
            {
                PluginPropertyUpdateReceived(this, new PluginPropertyChangedEventArgs(int.Parse(fields[0]), fields[1]));
            }
        }

        internal string[] Request(params string[] fields)
        {
            if (_connection == null)
            {
                throw new InvalidOperationException(string.Format("Not connected to target \"{0}\".", Name));
            }
            return _connection.Request(fields);
        }

        /// <summary>
        /// Starts the applet of the class id with the argument string. The last parameter is not
        /// used; its caller passes null.
        /// </summary>
        public bool StartApplet(int clsid, string args, object reserved)
        {
            return Request("STARTAPPLET", clsid.ToString(), args)[0] == "1";
        }

        public bool IsAppletRunning(int clsid)
        {
            return Request("ISAPPLETRUNNING", clsid.ToString())[0] == "1";
        }

        public bool StopApplet(string clsid)
        {
            return Request("STOPAPPLET", clsid)[0] == "1";
        }

        /// <summary>
        /// Starts the named program and returns its handle, 0 when it could not be started.
        /// </summary>
        public uint StartProgram(string name, string args)
        {
            return uint.Parse(Request("STARTPROGRAM", name, args)[0]);
        }

        public bool IsProgramRunning(uint handle)
        {
            return Request("ISPROGRAMRUNNING", handle.ToString())[0] == "1";
        }

        public bool EndProgram(uint handle)
        {
            return Request("ENDPROGRAM", handle.ToString())[0] == "1";
        }
    }
}
