using System;

namespace CyveTix.App.Scanner
{
    /// <summary>
    /// Data read by the hardware scanner, and what triggered the read.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string data, TriggerType triggerType)
        {
            Data = data;
            TriggerType = triggerType;
        }

        public string Data { get; }

        public TriggerType TriggerType { get; }
    }
}
