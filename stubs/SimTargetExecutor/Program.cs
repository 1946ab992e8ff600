// Stand-in for the simulator process, which is a whole host program and is not rebuilt here.
// It serves TM's requests on 127.0.0.1 for one target: it knows the target's applets and
// programs from <target>/fs/apps/ (an entry named by a decimal class id is an applet, any other
// entry a program), keeps which of them run, pushes an event line to every connection when an
// applet stops, and appends each request it acts on to <target>/Simulator.log.
// Usage: SimTargetExecutor targetFolder port [arguments...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SimTargetExecutor
{
    class Program
    {
        /// <summary>
        /// One connected program: who it said it is, and where its lines go.
        /// </summary>
        class Connection
        {
            public StreamWriter Writer;
            public string Name;
            public string ProcessId;
        }

        static string _targetPath;
        static object _lock = new object();
        static List<Connection> _connections = new List<Connection>();
        static HashSet<uint> _runningApplets = new HashSet<uint>();
        static Dictionary<uint, string> _programs = new Dictionary<uint, string>();
        static uint _nextHandle = 1;

        static void Main(string[] args)
        {
            _targetPath = args[0];
            int port = int.Parse(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log("Started on port {0} with arguments: {1}", port, string.Join(" ", args, 2, args.Length - 2));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            Connection connection = new Connection();
            connection.Writer = new StreamWriter(client.GetStream());
            connection.Writer.NewLine = "\n";
            connection.Writer.AutoFlush = true;
            StreamReader reader = new StreamReader(client.GetStream());
            lock (_lock)
            {
                _connections.Add(connection);
            }
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] request = Array.ConvertAll(line.Split(' '), Uri.UnescapeDataString);
                    lock (_lock)
                    {
                        List<string> reply = new List<string>() { "R" };
                        reply.AddRange(Handle(connection, request));
                        Send(connection, reply.ToArray());
                        if (request[0] == "SHUTDOWN")
                        {
                            Environment.Exit(0);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (_lock)
                {
                    _connections.Remove(connection);
                }
                client.Close();
            }
        }

        static string[] Handle(Connection connection, string[] request)
        {
            switch (request[0])
            {
                case "HELLO":
                    connection.Name = request[1];
                    connection.ProcessId = request[2];
                    return new string[] { "OK" };
                case "STATUS":
                    return new string[] { "INITIALIZED" };
                case "STARTAPPLET":
                    {
                        bool started = IsApplet(request[1]);
                        if (started)
                        {
                            _runningApplets.Add(ClassId(request[1]));
                        }
                        Log("StartApplet {0} args \"{1}\": {2}", request[1], request[2], started ? "started" : "not found");
                        return Answer(started);
                    }
                case "ISAPPLETRUNNING":
                    return Answer(_runningApplets.Contains(ClassId(request[1])));
                case "STOPAPPLET":
                    {
                        uint clsid = ClassId(request[1]);
                        bool stopped = _runningApplets.Remove(clsid);
                        Log("StopApplet {0}: {1}", request[1], stopped ? "stopped" : "not running");
                        if (stopped)
                        {
                            foreach (Connection other in _connections)
                            {
                                Send(other, "EVENT", ((int)clsid).ToString(), "Stopped");
                            }
                        }
                        return Answer(stopped);
                    }
                case "STARTPROGRAM":
                    {
                        uint handle = 0;
                        if (!IsApplet(request[1]) && Exists(request[1]))
                        {
                            handle = _nextHandle++;
                            _programs[handle] = request[1];
                        }
                        Log("StartProgram \"{0}\" args \"{1}\": handle {2}", request[1], request[2], handle);
                        return new string[] { handle.ToString() };
                    }
                case "ISPROGRAMRUNNING":
                    return Answer(_programs.ContainsKey(uint.Parse(request[1])));
                case "ENDPROGRAM":
                    {
                        bool ended = _programs.Remove(uint.Parse(request[1]));
                        Log("EndProgram {0}: {1}", request[1], ended ? "ended" : "not running");
                        return Answer(ended);
                    }
                case "INVOKE":
                    Log("InvokeProxy class {0} method {1} string \"{2}\"", request[1], request[2], request[3]);
                    return new string[] { "OK" };
                case "EVENTSTRING":
                    Log("SimEventString code {0} string \"{1}\"", request[1], request[2]);
                    return new string[] { "OK" };
                case "CLIENTS":
                    {
                        List<string> names = new List<string>();
                        foreach (Connection other in _connections)
                        {
                            if (other != connection && other.Name != null)
                            {
                                names.Add(string.Format("{0} (PID={1})", other.Name, other.ProcessId));
                            }
                        }
                        return names.ToArray();
                    }
                case "SHUTDOWN":
                    Log("ShutDown");
                    return new string[] { "OK" };
                default:
                    return new string[] { "ERROR" };
            }
        }

        static string[] Answer(bool value)
        {
            return new string[] { value ? "1" : "0" };
        }

        /// <summary>
        /// TM sends a class id as a signed or an unsigned number; both stand for the same applet.
        /// </summary>
        static uint ClassId(string value)
        {
            return value.StartsWith("-") ? (uint)int.Parse(value) : uint.Parse(value);
        }

        static bool Exists(string entry)
        {
            string path = Path.Combine(_targetPath, "fs", "apps", entry);
            return entry != string.Empty && (File.Exists(path) || Directory.Exists(path));
        }

        /// <summary>
        /// An applet is an entry of fs/apps named by a decimal class id.
        /// </summary>
        static bool IsApplet(string entry)
        {
            uint clsid;
            return uint.TryParse(entry, out clsid) && Exists(entry);
        }

        static void Send(Connection connection, params string[] fields)
        {
            try
            {
                connection.Writer.WriteLine(string.Join(" ", Array.ConvertAll(fields, Uri.EscapeDataString)));
            }
            catch (IOException)
            {
            }
        }

        static void Log(string format, params object[] values)
        {
            File.AppendAllText(Path.Combine(_targetPath, "Simulator.log"), DateTime.Now.ToString("s") + " " + string.Format(format, values) + Environment.NewLine);
        }
    }
}
