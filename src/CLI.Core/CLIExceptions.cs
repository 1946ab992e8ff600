using System;

namespace CLI.Core
{
    /// <summary>
    /// The arguments given to a command are wrong; the engine prints the message and the usage.
    /// </summary>
    public class CLIParameterException : Exception
    {
        public CLIParameterException(string message)
            : base(message)
        {
        }

        public CLIParameterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A command failed while running; the engine prints the message and those of the inner
    /// exceptions.
    /// </summary>
    public class CLIExecutionException : Exception
    {
        public CLIExecutionException(string message)
            : base(message)
        {
        }

        public CLIExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
