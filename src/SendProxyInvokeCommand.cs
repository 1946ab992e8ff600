/*
 * Implements SendInvokeString. It looks up a sim target, requires it to have a process ID, and
 * connects to it with a 10000 ms timeout. It parses a plugin class ID and a method ID, then passes
 * them with an optional parameter string to InvokeProxy on the target controller. The connected
 * target is kept in a field, and every path after a successful connect disconnects and clears it.
 * Lookup, not-running and connection failures return -1, parse failures return 1, and success
 * returns 0.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    class SendProxyInvokeCommand : CLICommand
    {
        /// <summary>
        /// Holds the target only while Execute runs; it is reset to null after each disconnect.
        /// </summary>
        SimTarget _connectedTarget = null;
        public override string Name
        {
            get { return "SendInvokeString"; }
        }

        public override string Alias
        {
            get { return "sis"; }
        }

        public override string HelpSummary
        {
            get { return "call an invoke method in the plugin proxy"; }
        }

        public override string Usage
        {
            get { return "SendInvokeString TargetNameOrPath pluginID methodID [invokeString]"; }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parms = new List<CLIUnnamedParameter>();

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "TargetNameOrPath",
                        "The name of a running target to send the string event to"
                    )
                );

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "pluginID",
                        "hex or dec number for the classID of the plugin"
                    )
                );

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "methodID",
                        "the id of the method to invoke, this is defined in the pluginProxy"
                    )
                );

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "invokeString",
                        "optional, the string that contains the parameters for the invoke method."
                    )
                );
                

                return parms.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty array: the command declares no named parameters.
        /// </summary>
        public override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> parms = new List<CLINamedParameter>();

                return parms.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty array: the command declares no flags.
        /// </summary>
        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> flags = new List<CLIFlag>();

                return flags.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is the command word, so target, pluginID and methodID are at indices 1 to 3,
            // and the optional invokeString is at index 4.
            if( unnamedArgs.Count < 4  )
            {
                throw new CLIParameterException("TargetNameOrPath, pluginId, methodId must be specified");
            }

            _connectedTarget = SimTargetManager.GetTarget(unnamedArgs[1]);
            if (_connectedTarget == null)
            {
                Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
                return -1;
            }

            // check to see if it's running
            if (_connectedTarget.ProcessId == -1)
            {
                Console.WriteLine("The target \"{0}\" is not running.", unnamedArgs[1]);
                return -1;
            }
            
            // ok, it has a process ID, so connect to the running target
            if( !_connectedTarget.ConnectToRunningTarget(10000))
            {
                Console.WriteLine("Can't connect to target \"{0}\".", unnamedArgs[1]);
                return -1;
            }

            string clsidStr = unnamedArgs[2];
            uint classId = 0;
            try
            {
                // Hex is chosen when "0x" appears anywhere in the text, in any case.
                // Convert.ToUInt32 with base 16 accepts a leading 0x, so "0x1A" gives 26, while
                // "26" is parsed as decimal 26.
                if (clsidStr.ToUpper().Contains("0X"))
                {
                    classId = Convert.ToUInt32(clsidStr, 16);
                }
                else
                {
                    classId = System.UInt32.Parse(clsidStr);
                }
            }
            catch
            {
                Console.WriteLine("clsid is not an integer string");
                _connectedTarget.Disconnect(10000);
                _connectedTarget = null;
                return 1;
            }

            string invokeIDStr = unnamedArgs[3];
            uint invokeId;
            try
            {
                // The method ID is decimal only; a hex form such as "0x5" lands in the catch
                // below.
                invokeId = UInt32.Parse(invokeIDStr);
            }
            catch
            {
                Console.WriteLine("methodId is not an integer string");
                _connectedTarget.Disconnect(10000);
                _connectedTarget = null;
                return 1;
            }

            string paramString = string.Empty;
            // The parameter string is taken only when exactly five arguments are present; with any
            // other count it stays empty.
            if (unnamedArgs.Count == 5)
            {
                paramString = unnamedArgs[4];
            }

            // Disconnects also when the call throws.
            try
            {
                // If InvokeProxy throws, the finally block still disconnects and clears the field
                // before the exception leaves Execute.
                _connectedTarget.TargetController.InvokeProxy(classId, invokeId, paramString);
            }
            finally
            {
                _connectedTarget.Disconnect(10000);
                _connectedTarget = null;
            }
            return 0;
        }
    }
}
