/*
 * Hosts the add-in. The constructor publishes the instance through App. Run then captures the COM
 * application, opens the logger, loads the application settings and hooks settings changes to an
 * immediate save. Log and LogEx write timestamped lines through the static logger, so any calls
 * made before Run creates it are dropped. LoadMain, reached from the key-in commands, builds the
 * main control and keeps it in mainWindow.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;

using TitleBlock.Properties;

namespace TitleBlock
{
    [AddIn(MdlTaskID = "TitleBlock", KeyinTree = "TitleBlock.commands.xml")]
    public sealed class Program : AddIn
    {
        #region Constructor
        /// <summary>
        /// Storing this instance in App lets static code, such as the key-in handlers, reach the
        /// running add-in.
        /// </summary>
        private Program(IntPtr mdlDescriptor) : base(mdlDescriptor)
        {
            App = this;
        }
        #endregion Constructor

        #region Properties
        public static Program App { get; private set; }

        public static Bentley.Interop.MicroStationDGN.Application microstation { get; private set; }

        public bool BatchStatus { get; set; }
        #endregion Properties

        // Save the settings file when any setting changes
        private static void SaveSettings(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Settings.Default.Save();
        }

        // Run the add-in
        protected override int Run(string[] commandLine)
        {
            microstation = Utilities.ComApp;

            const string OrganizationName = @"\Renvoto";
            const string LogFileName = @"\TitleBlock.Log";
            log = new ApplicationLogger(LogFileName, OrganizationName);
            Log("TITLE BLOCK LOADED");

            // A failed settings load ends Run with exit code 1 before the save handler is
            // attached.
            if(!ApplicationSettings.InitAppSettings())
            {
                // Raise message for user
                MessageBox.Show("Unable to read Titleblock.Settings.xml. Exiting.", "Title Block",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return 1; // exit code for error
            }

            // Save settings that need to be changed by program
            Settings.Default.PropertyChanged -= SaveSettings;
            // Removing the handler before adding it keeps a single subscription even if Run
            // executes more than once, so each change saves the file once.
            Settings.Default.PropertyChanged += SaveSettings;

            return 0; // exit code for success
        }

        public Program Instance()
        {
            return App;
        }

        public static ApplicationLogger log;

        public object mainWindow;

        public void LoadMain()
        {
            mainWindow = new MainUC();
        }

        public void Program_NewDesignFile(AddIn sender, NewDesignFileEventArgs eventArgs)
        {
        }

        public static DgnModel ActiveDgnModel => Session.Instance.GetActiveDgnModel();

        public static DgnFile ActiveDgnFile => Session.Instance.GetActiveDgnFile();

        public static void Log(string s)
        {
            // Each line is the short date, a comma, the short time, a colon, then the message, all
            // in the current culture's formats.
            if (log != null) log.WriteLine(DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString() + ": " + s);
        }

        public static void LogEx(Exception ex)
        {
            var exMsg = new StringBuilder();
            var level = 0;
            // Walks the InnerException chain. Level 0 is labelled as the base exception and each
            // deeper level as Inner Exception # n. A stack trace is added only when present, and
            // the whole chain goes out in one Log call.
            while (ex != null)
            {
                exMsg.AppendLine((level > 0 ? "\nInner Exception # " + level + " | " : "\nBase Exception: ") + ex.Message + "\n");
                if (!string.IsNullOrEmpty(ex.StackTrace)) exMsg.AppendLine("Stack Trace: " + ex.StackTrace + "\n");
                ex = ex.InnerException;
                level++;
            }
            Log(exMsg.ToString());
        }
    }
}
