/*
 * Launches a component services program or an applet on a running simulated target, and can block
 * until it ends. Execute resolves the target, connects to it and reads the argument string and an
 * optional timeout. The program branch then calls StartProgram and polls IsProgramRunning; the
 * applet branch parses the numeric id, calls StartApplet and waits on _waitHandle. During the
 * applet wait, AppletStoppedEvent is attached to PluginPropertyUpdateReceived and sets _waitHandle
 * once the applet with id _runningClsid is no longer running. The field _connectedTarget is shared
 * with that handler, and parameter errors, failed returns and the normal end all disconnect after
 * the connect step.
 */
namespace SimTargetManagement.TM
{
    using System;
    using System.Collections.Generic;
    using CLI.Core;
    using SimTargetManagement.Core;
    using System.Threading;


    class StartAppCommand : CLICommand
    {
        public override string Name
        {
            get { return "StartApp"; }
        }

        public override string Alias
        {
            get { return "sa"; }
        }

        public override string HelpSummary
        {
            get { return "Starts an Applet or Program on target."; }
        }

        public override string Usage
        {
            get { return "StartApp TargetNameOrPath CLSID|ProgramName [-p] [-args=\"...\"] [-w] [-t=xxx]"; }
        }

        public  override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> args = new List<CLINamedParameter>();
                args.Add(new CLINamedParameter("args", "a", "A string of arguments sent to the app."));
                args.Add(new CLINamedParameter("timeout", "t", "The number of millisecond to wait before return."));
                return args.ToArray();
            }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name of a running target to start an app or ctf program, or the path to the folder that contains the target."));
                args.Add(new CLIUnnamedParameter("CLSID|ProgramName", "CLSID of the Applet to start or name of the program to start (when using -p)."));
                return args.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> args = new List<CLIFlag>();
                args.Add(new CLIFlag("Program", "p", "When present, ProgramName is used to launch a component services program."));
                args.Add(new CLIFlag("Wait", "w", "When present, the sa command won't return until the applet or program exits"));
                return args.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 1 is the target name or path and index 2 the CLSID or program name, so fewer
            // than three entries cannot name both.
            if (unnamedArgs.Count < 3)
            {
                throw new CLIParameterException("TargetNameOrPath and CLSID must be specified");
            }

            _connectedTarget = SimTargetManager.GetTarget(unnamedArgs[1]);
            if (_connectedTarget == null)
            {
                System.Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
                return -1;
            }

            // A ProcessId of -1 marks a target with no running process; no connection is attempted
            // then.
            if (_connectedTarget.ProcessId == -1)
            {
                System.Console.WriteLine("The target \"{0}\" is not running.", unnamedArgs[1]);
                return -1;
            }

            // 10000 is passed as the connect limit. A false result ends the command with -1, and
            // there is nothing to disconnect yet.
            if (_connectedTarget.ConnectToRunningTarget(10000) == false)
            {
                System.Console.WriteLine("Can't connect to target \"{0}\".", unnamedArgs[1]);
                return -1;
            }

            string strArgs = string.Empty;
            // Here the alias "a" is checked before "args", the reverse of the start command, so
            // "a" wins when both are given.
            if (namedArgs.ContainsKey("a"))
            {
                strArgs = namedArgs["a"];
            }
            else if (namedArgs.ContainsKey("args"))
            {
                strArgs = namedArgs["args"];
            }

            // This default only counts when bTimeout is set, and bTimeout is set only after a
            // successful parse. Without a timeout argument, both waits below therefore have no
            // limit.
            int nTimeout = 1000000;
            bool bTimeout = false;
            int nRTN = 0;
            if (namedArgs.ContainsKey("timeout"))
            {
                try
                {
                    // Text that is no number, or one out of the int range, disconnects and is
                    // reported as a parameter error.
                    nTimeout = Int32.Parse(namedArgs["timeout"]);
                    bTimeout = true;
                }
                catch (Exception ex)
                {
                    _connectedTarget.Disconnect(10000);
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["timeout"]), ex);
                }
            }
            else if (namedArgs.ContainsKey("t"))
            {
                try
                {
                    nTimeout = Int32.Parse(namedArgs["t"]);
                    bTimeout = true;
                }
                catch (Exception ex)
                {
                    _connectedTarget.Disconnect(10000);
                    throw new CLIParameterException(string.Format("Timeout value \"{0}\" is not a valid integer", namedArgs["t"]), ex);
                }

            }

            if (flags.Contains("Program") || flags.Contains("p"))
            {
                // start the program
                string programName = unnamedArgs[2];
                if (!string.IsNullOrEmpty(strArgs))
                {
                    Console.WriteLine(" Args=\"{0}\"", strArgs);
                }
                else
                {
                    Console.WriteLine();
                }
                // StartProgram returns a handle. A result of 0 is treated as failure (exit value
                // 1); any other value is printed in hex and is the handle polled below, which
                // StopApp -p also accepts.
                uint ret = _connectedTarget.StartProgram(programName, strArgs);
                Console.Write("Program \"{0}\" started.", programName);
                Console.WriteLine("Result={0:X}", ret);
                if (ret != 0)
                {
                    if (flags.Contains("Wait") || flags.Contains("w"))
                    {
                        DateTime timeStart = DateTime.Now;
                        // Polls every 500 ms and checks the deadline only after each sleep, so the
                        // wait can overrun by up to one interval. With -t=1200 the checks fall
                        // near 500, 1000 and 1500 ms, and the loop ends at about 1500 ms.
                        while (_connectedTarget.IsProgramRunning(ret))
                        {
                            Thread.Sleep(500);
                            if ((bTimeout == true) && (DateTime.Now.Subtract(timeStart).TotalMilliseconds >= nTimeout))
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    nRTN = 1;
                }
            }
            else
            {
                // start the applet
                string strCLSID = unnamedArgs[2];
                int nProxyID = 0;
                // Any "0x" anywhere in the text, in either case, selects base 16. Convert.ToInt32
                // with base 16 accepts the prefix, so "0x1A" gives 26, and values above 0x7FFFFFFF
                // wrap to negatives, so "0xFFFFFFFF" gives -1. Text such as "10x5" also lands here
                // and fails the parse.
                if (strCLSID.ToUpper().Contains("0X"))
                {
                    try
                    {
                        nProxyID = Convert.ToInt32(strCLSID, 16);
                    }
                    catch
                    {
                        System.Console.WriteLine("clsid is not an integer string");
                        _connectedTarget.Disconnect(10000);
                        _connectedTarget = null;
                        return 1;
                    }
                }
                else
                {
                    try
                    {
                        // Without the prefix the id is read as decimal, so "1A" fails and the
                        // message hints at adding 0x.
                        nProxyID = Int32.Parse(strCLSID);
                    }
                    catch
                    {
                        System.Console.WriteLine("clsid is not an integer string, hex string must have 0x");
                        _connectedTarget.Disconnect(10000);
                        _connectedTarget = null;
                        return 1;
                    }
                }

                // The third argument is passed as null. A false result marks the command as failed
                // with exit value 1.
                if (_connectedTarget.StartApplet(nProxyID, strArgs, null) == false)
                {
                    Console.Write("Unable to start Applet {0}", strCLSID);
                    if (!string.IsNullOrEmpty(strArgs))
                    {
                        Console.WriteLine(" - Args=\"{0}\"", strArgs);
                    }
                    else
                    {
                        Console.WriteLine();
                    }
                    nRTN = 1;
                }
                else
                {
                    Console.Write("Applet \"{0}\" started.", strCLSID);
                    if (!string.IsNullOrEmpty(strArgs))
                    {
                        Console.WriteLine(" Args=\"{0}\"", strArgs);
                    }
                    else
                    {
                        Console.WriteLine();
                    }

                    if (flags.Contains("Wait") || flags.Contains("w"))
                    {

                        // Stored before the handler is attached, so the handler compares events
                        // against the id just started.
                        _runningClsid = nProxyID;
                        // The handler is attached before the 5000 ms pause, so a stop reported
                        // during the pause can already set _waitHandle. If the applet is gone
                        // after the pause, no wait happens at all.
                        _connectedTarget.PluginPropertyUpdateReceived += new PluginPropertyUpdateEventHandler(AppletStoppedEvent);
                        Thread.Sleep(5000);
                        if (_connectedTarget.IsAppletRunning(nProxyID) == true)
                        {
                            if (bTimeout == true)
                            {
                                // The result of WaitOne is not read, so reaching the timeout and
                                // seeing the applet stop both end the command with 0.
                                _waitHandle.WaitOne(nTimeout);
                            }
                            else
                            {
                                _waitHandle.WaitOne();
                            }
                        }
                        // Removing a newly created delegate works because delegates compare equal
                        // by target object and method, so this detaches the handler added above.
                        _connectedTarget.PluginPropertyUpdateReceived -= new PluginPropertyUpdateEventHandler(AppletStoppedEvent);


                    }
                }
            }

            // Normal end for both branches: the target is disconnected and the field cleared. nRTN
            // is 0 on success and 1 when the start failed.
            _connectedTarget.Disconnect(10000);
            _connectedTarget = null;
            Console.WriteLine("returnvalue = {0}", nRTN);
            return nRTN;
        }

        /// <summary>
        /// Either a matching proxy id or any event whose Field is "Stopped" triggers the check. The
        /// handle is set only once IsAppletRunning confirms that _runningClsid has stopped, so
        /// unrelated events cannot release the wait.
        /// </summary>
        void AppletStoppedEvent(object sender, PluginPropertyChangedEventArgs eventArgs)
        {
            if ((_runningClsid == eventArgs.ProxyID) || (eventArgs.Field == "Stopped"))
            {
                if (_connectedTarget.IsAppletRunning(_runningClsid) == false)
                {
                    _waitHandle.Set();
                }
            }
        }
        /// <summary>
        /// Manual-reset event that stays signaled after Set; Execute waits on it and
        /// AppletStoppedEvent sets it.
        /// </summary>
        EventWaitHandle _waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        /// <summary>
        /// Id of the applet being waited on; read by AppletStoppedEvent.
        /// </summary>
        int _runningClsid = 0;
        SimTarget _connectedTarget;
    }
}
