using System;

namespace ProfileManagement.Core
{
    public delegate void ProgressMessageEventHandler(object sender, ProgressMessageEventArgs e);

    /// <summary>
    /// Carries one line of progress, such as a platform file that was copied.
    /// </summary>
    public class ProgressMessageEventArgs : EventArgs
    {
        public ProgressMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
