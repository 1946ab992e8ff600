using System;

namespace SimTargetManagement.Core
{
    public delegate void GenericMessageEventHandler(object sender, GenericMessageEventArgs eventArgs);

    /// <summary>
    /// A status message from a target, such as the steps of a shut-down.
    /// </summary>
    public class GenericMessageEventArgs : EventArgs
    {
        public GenericMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public delegate void PluginPropertyUpdateEventHandler(object sender, PluginPropertyChangedEventArgs eventArgs);

    /// <summary>
    /// A property change pushed by the running simulator, such as "Stopped" for an applet.
    /// </summary>
    public class PluginPropertyChangedEventArgs : EventArgs
    {
        public PluginPropertyChangedEventArgs(int proxyID, string field)
        {
            ProxyID = proxyID;
            Field = field;
        }

        public int ProxyID { get; private set; }
        public string Field { get; private set; }
    }

    public enum TargetStatus
    {
        Stopped
    }

    public class TargetStatusEventArgs : EventArgs
    {
        public TargetStatus Status { get; set; }
    }
}
