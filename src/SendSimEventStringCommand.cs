/*
 * Implements SendSimEventString. It looks up a sim target, requires it to have a process ID, and
 * connects with a 10000 ms timeout. It then parses an event code (hex when the text contains "0x",
 * otherwise decimal) and passes it, with an optional payload string, to SimulatorStringInvoke. The
 * connection is held in a field and is always released after a successful connect. Lookup and
 * connection failures return -1, a bad event code returns 1, and success returns 0.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;
using System.Net.Sockets;

namespace SimTargetManagement.TM
{
    class SendSimEventStringCommand : CLICommand
    {
        /// <summary>
        /// Non-null only between a successful lookup in Execute and the disconnect that follows.
        /// </summary>
        SimTarget _connectedTarget = null;
        public override string Name
        {
            get { return "SendSimEventString"; }
        }

        public override string Alias
        {
            get { return "sendes"; }
        }

        public override string HelpSummary
        {
            get { return "Send a Simulator event string with the event code"; }
        }

        public override string Usage
        {
            get { return "SendSimEventString TargetNameOrPath eventcode [eventstring]"; }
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
                        "eventcode",
                        "hex or dec number for the event code"
                    )
                );

                parms.Add
                (
                    new CLIUnnamedParameter
                    (
                        "eventstring",
                        "optional, The event string that will be parsed as the event payload"
                    )
                );
                
                return parms.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty array: no named parameters are declared.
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
        /// Returns an empty array: no flags are declared.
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
            // Index 0 is the command word; the target and event code are at indices 1 and 2, and
            // the optional payload is at index 3.
            if( unnamedArgs.Count < 3  )
            {
                throw new CLIParameterException("TargetNameOrPath, eventcode must be specified");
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

            string eventCodeStr = unnamedArgs[2];
            uint eventCode = 0;
            try
            {
                // For example, "0x200" parses as hex to 512, while "512" parses as decimal to 512.
                if(eventCodeStr.ToUpper().Contains("0X") )
                {
                    eventCode = Convert.ToUInt32(eventCodeStr, 16);
                }
                else
                {
                    eventCode = System.UInt32.Parse(eventCodeStr);    
                }
            }
            catch
            {
                // Any failure to parse the event code, including overflow, disconnects the open
                // connection and returns 1.
                Console.WriteLine("clsid is not an integer string");
                _connectedTarget.Disconnect(10000);
                _connectedTarget = null;
                return 1;
            }

            string paramString = string.Empty;
            // The payload is used only when exactly four arguments are present; otherwise an empty
            // string is sent.
            if( unnamedArgs.Count == 4 )
            {
                paramString = unnamedArgs[3];
            }

            // Disconnects also when the call throws.
            try
            {
                // The finally block disconnects even if this call throws, and the exception then
                // propagates out of Execute.
                _connectedTarget.TargetController.SimulatorStringInvoke(eventCode, paramString);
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
