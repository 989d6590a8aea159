// MicroStation stand-in: a plain replacement, written from TitleBlock's calls, of the part of the
// Bentley.MstnPlatformNET API that the add-in uses. MicroStation itself is not rebuilt here.
using System;

namespace Bentley.MstnPlatformNET
{
    /// <summary>The base of an add-in: MicroStation constructs it with its descriptor and calls Run.</summary>
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDescriptor)
        {
        }

        protected abstract int Run(string[] commandLine);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
        public string KeyinTree { get; set; }
    }

    public class NewDesignFileEventArgs : EventArgs
    {
    }

    public class Session
    {
        public static Session Instance { get; } = new Session();

        public DgnPlatformNET.DgnModel GetActiveDgnModel() => null;

        public DgnPlatformNET.DgnFile GetActiveDgnFile() => null;
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        /// <summary>The one application object of the session.</summary>
        public static Interop.MicroStationDGN.Application ComApp { get; } = new Interop.MicroStationDGN.Application();
    }
}

namespace Bentley.MstnPlatformNET.GUI
{
    public class GuiInteropHelper : IDisposable
    {
        public void Attach(AddIn addIn, bool attachToMainFrame, string name)
        {
        }

        public void Detach()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Bentley.MstnPlatformNET.WPF
{
    public class WPFInteropHelper : GUI.GuiInteropHelper
    {
        public WPFInteropHelper(System.Windows.Window window)
        {
        }
    }
}
