namespace SimTargetManagement.Core
{
    /// <summary>
    /// Sends invoke requests and event strings to the simulator over the target's connection.
    /// </summary>
    public class TargetController
    {
        private SimTarget _target;

        internal TargetController(SimTarget target)
        {
            _target = target;
        }

        public void InvokeProxy(uint classId, uint methodId, string invokeString)
        {
            _target.Request("INVOKE", classId.ToString(), methodId.ToString(), invokeString);
        }

        public void SimulatorStringInvoke(uint eventCode, string eventString)
        {
            _target.Request("EVENTSTRING", eventCode.ToString(), eventString);
        }
    }
}
