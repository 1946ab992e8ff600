/*
 * Deletes a simulated target found by name or folder path and reports success on the console. A
 * missing target and a failed delete are both thrown as CLIExecutionException, the latter with the
 * original error as its inner exception. Only a successful delete returns a value, which is 0.
 */
using System;
using System.Collections.Generic;
using CLI.Core;
using SimTargetManagement.Core;

namespace SimTargetManagement.TM
{
    class DeleteCommand : CLICommand
    {
        public override string Name
        {
            get { return "delete"; }
        }
        public override string Alias
        {
            get { return "d"; }
        }
        public override string HelpSummary
        {
            get { return "Deletes the specified target from the system."; }
        }
        public override CLIUnnamedParameter[] UnNamedParameters
        {
            get
            {
                List<CLIUnnamedParameter> parameters = new List<CLIUnnamedParameter>();
                parameters.Add(new CLIUnnamedParameter("nameOrPath", "The name of the target to delete, or the path to the folder that contains it."));
                return parameters.ToArray();
            }
        }
        public override string Usage
        {
            get { return "delete nameOrPath"; }
        }

        public override int Execute(List<string> unnamedArgs, Dictionary<string, string> namedArgs, List<string> flags)
        {
            // Index 0 is not read; the name or path is the second entry.
            if (unnamedArgs.Count < 2)
            {
                throw new CLIParameterException("Target name or path must be specified.");
            }

            string targetName = unnamedArgs[1];

            SimTarget target = SimTargetManager.GetTarget(targetName);

            if(target == null)
            {
                throw new CLIExecutionException(string.Format("Target \"{0}\" does not exist.", targetName));
            }

            // target.Delete is wrapped so that any failure surfaces with the target name as typed.
            try
            {
                target.Delete();
            }
            catch(Exception e)
            {
                throw new CLIExecutionException(string.Format("Unable to delete target \"{0}\"", targetName),e);
            }

            Console.WriteLine("Target \"{0}\" deleted successfully.", targetName);
            return 0;
        }
    }
}
