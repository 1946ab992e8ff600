using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace SimTargetManagement.Core
{
    /// <summary>
    /// One TCP connection to a running simulator. Each message is one line of fields apart by
    /// spaces, each field URI-escaped. A request gets one reply line starting with "R"; the
    /// simulator also pushes event lines starting with "EVENT".
    /// </summary>
    internal class SimulatorConnection
    {
        private const int ReplyTimeout = 10000;

        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;
        private Thread _readThread;
        private BlockingCollection<string[]> _replies = new BlockingCollection<string[]>();
        private object _requestLock = new object();

        /// <summary>
        /// Raised off the reading thread with the fields of each event line.
        /// </summary>
        public event Action<string[]> EventReceived;

        private SimulatorConnection(TcpClient client)
        {
            _client = client;
            _reader = new StreamReader(client.GetStream());
            _writer = new StreamWriter(client.GetStream());
            _writer.NewLine = "\n";
            _writer.AutoFlush = true;
            _readThread = new Thread(ReadLines);
            _readThread.IsBackground = true;
            _readThread.Start();
        }

        /// <summary>
        /// Connects to the simulator on the loopback port, trying until the timeout passes, and
        /// says which program this is. Null when no connection could be made.
        /// </summary>
        public static SimulatorConnection Open(int port, int timeout)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            do
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    SimulatorConnection connection = new SimulatorConnection(client);
                    connection.Request("HELLO", Assembly.GetEntryAssembly().GetName().Name, Environment.ProcessId.ToString());
                    return connection;
                }
                catch (Exception e) when (e is SocketException || e is IOException)
                {
                    client.Close();
                    Thread.Sleep(100);
                }
            }
            while (DateTime.Now < deadline);
            return null;
        }

        public string[] Request(params string[] fields)
        {
            lock (_requestLock)
            {
                _writer.WriteLine(string.Join(" ", Array.ConvertAll(fields, Uri.EscapeDataString)));
                string[] reply;
                if (!_replies.TryTake(out reply, ReplyTimeout))
                {
                    throw new IOException("The simulator did not answer.");
                }
                return reply;
            }
        }

        private void RaiseEvent(object values)
        {
            Action<string[]> handler = EventReceived;
            if (handler != null)
            {
                handler((string[])values);
            }
        }

        public void Close(int timeout)
        {
            _client.Close();
            _readThread.Join(timeout);
        }

        private void ReadLines()
        {
            try
            {
                string line;
                while ((line = _reader.ReadLine()) != null)
                {
                    string[] fields = Array.ConvertAll(line.Split(' '), Uri.UnescapeDataString);
                    string[] values = new string[fields.Length - 1];
                    Array.Copy(fields, 1, values, 0, values.Length);
                    if (fields[0] == "EVENT")
                    {
                        ThreadPool.QueueUserWorkItem(RaiseEvent, values);
                    }
                    else
                    {
                        _replies.Add(values);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            _replies.CompleteAdding();
        }
    }
}
