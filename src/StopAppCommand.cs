/*
 * Stops an applet or ends a program on a running simulated target. Execute resolves the target,
 * connects to it and parses the id as decimal or hex. With the program flag it calls EndProgram,
 * otherwise StopApplet, after first checking that the program or applet is running. Each return
 * after the connect disconnects first, and an id that is not running counts as success.
 */
namespace SimTargetManagement.TM
{
    using System;
    using System.Collections.Generic;
    using CLI.Core;
    using SimTargetManagement.Core;


    class StopAppCommand : CLICommand
    {
        public override string Name
        {
            get { return "StopApp"; }
        }

        public override string Alias
        {
            get { return "ka"; }
        }

        public override string HelpSummary
        {
            get { return "Stops the Applet or Program on target."; }
        }

        public override string Usage
        {
            get { return "ka TargetNameOrPath CLSID|ProgramHandle [-p] [-args=\"...\"]"; }
        }

        public  override CLINamedParameter[] NamedParameters
        {
            get
            {
                List<CLINamedParameter> args = new List<CLINamedParameter>();
                return args.ToArray();
            }
        }

        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> args = new List<CLIUnnamedParameter>();
                args.Add(new CLIUnnamedParameter("TargetNameOrPath", "The name of a running target to stop a running app or ctf program, or the path to the folder that contains the target."));
                args.Add(new CLIUnnamedParameter("CLSID|ProgramHandle", "CLSID of the Applet to stop or the handle returned when program started using -p."));
                return args.ToArray();
            }
        }

        public override CLIFlag[] Flags
        {
            get
            {
                List<CLIFlag> args = new List<CLIFlag>();
                args.Add(new CLIFlag("Program", "p", "When present, ProgramHandle is used to get the status of the program."));
                return args.ToArray();
            }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 1 names the target and index 2 holds the CLSID or the program handle.
            if (unnamedArgs.Count < 3)
            {
                throw new CLIParameterException("TargetNameOrPath, and CLSID or ProgramHandle must be specified");
            }

            SimTarget target = SimTargetManager.GetTarget(unnamedArgs[1]);
            if (target == null)
            {
                System.Console.WriteLine("Target \"{0}\" does not exist.", unnamedArgs[1]);
                return -1;
            }

            if (target.ProcessId == -1)
            {
                System.Console.WriteLine("The target \"{0}\" is not running.", unnamedArgs[1]);
                return -1;
            }

            target.ConnectToRunningTarget(10000);

            string StrID = unnamedArgs[2];
            UInt32 nID = 0;
            // Base 16 is chosen when "0X" appears anywhere in the upper-cased text, and
            // Convert.ToUInt32 accepts the 0x prefix in base 16. So "0x1A" gives 26 and "42" gives
            // 42, while "-1" or text outside the UInt32 range fails and returns 1.
            int nID_Base = StrID.ToUpper().Contains("0X") ? 16 : 10;
            try
            {
                nID = Convert.ToUInt32(StrID, nID_Base);
            }
            catch
            {
                System.Console.WriteLine("clsid/programhandle is not an integer string");
                target.Disconnect(10000);
                return 1;
            }

            bool bRet = false;
            if (flags.Contains("Program") || flags.Contains("p"))
            {
                // check if its running
                if (target.IsProgramRunning(nID) == false)
                {
                    // A program that is not running is reported but returns 0, so stopping an
                    // already stopped program is not an error.
                    Console.WriteLine("Program \"{0}\" is not running.", StrID);
                    target.Disconnect(10000);
                    return 0;
                }

                // After the disconnect, a false result from EndProgram maps to exit value 1 and
                // true maps to 0.
                bRet = target.EndProgram(nID);
                System.Console.WriteLine("EndProgram \"{0}\" returned {1}.", StrID, bRet);

                target.Disconnect(10000);
                if (!bRet)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {

                // check if its running
                if (target.IsAppletRunning((int)nID) == false)
                {
                    // The running check above casts the id to int unchecked, so 0xFFFFFFFF becomes
                    // -1, the same value StartApp gets from that text. A stopped applet returns 0,
                    // like a stopped program.
                    Console.WriteLine("Applet {0} is not running.", StrID);
                    target.Disconnect(10000);
                    return 0;
                }
                // StopApplet takes the id as decimal text, so an input of "0x1A" is passed as
                // "26".
                bRet = target.StopApplet(nID.ToString());
                System.Console.WriteLine("StopApplet {0} returned {1}.", StrID, bRet);
                target.Disconnect(10000);
                if (!bRet)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
