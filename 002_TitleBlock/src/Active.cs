/*
 * Thin static helpers over the running MicroStation COM application in Program.microstation. They
 * post info-level messages, expose the active model and design file, and report the last bridge
 * error.
 */
using Bentley.DgnPlatformNET;

namespace TitleBlock
{
    public static class Active
    {
        public static void InfoMessage(string message)
        {
            Program.microstation.MessageCenter.AddMessage(message, "",
                Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
        }
        /// <summary>
        /// This is read from the application on each access, so it follows whichever model is
        /// active at that moment.
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.ModelReference ComModel => Program.microstation.ActiveModelReference;

        public static Bentley.Interop.MicroStationDGN.DesignFile ComDesignFile => Program.microstation.ActiveDesignFile;

        public static void PWErrorMessages()
        {
            var error = pwbridge.net.PwBridge.ErrorMessage();
            Program.Log("pwErrorInfo" + error);
            // The same text goes to both the log and the message center.
            InfoMessage("pwErrorInfo" + error);
        }
    }
}
