/*
 * Appends text lines to a log file under the user's roaming AppData folder. The constructor
 * validates both names, then creates the organization folder and its Logger subfolder. Each
 * WriteLine opens the file in that folder, appends one line and closes it again.
 */
using System;
using System.IO;

namespace TitleBlock
{
    public class ApplicationLogger
    {
        private readonly string logFileName;
        private readonly string organizationName;

        public string AppDataFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Both parts are appended with no separator added, so organizationName must supply its own
        /// backslash: \Org gives ...\Roaming\Org\Logger.
        /// </summary>
        private string LoggerFolder => AppDataFolderPath + organizationName + "\\Logger";

        /// <summary>
        /// Constructor. Parameter logFileName must have a foler separator slash "\" else an exception is thrown.
        /// </summary>
        public ApplicationLogger(string logFileName, string organizationName)
        {
            if (string.IsNullOrEmpty(logFileName))
                throw new ArgumentNullException("logFileName", "Parameter logFileName cannot be null or emtpy.");

            // Only the presence of a backslash is checked. The name is appended directly to
            // LoggerFolder, so \app.log becomes ...\Logger\app.log.
            if (!logFileName.Contains(@"\"))
                throw new ArgumentException(@"Parameter logFileName must have a folder separator slash \ ");

            if (string.IsNullOrEmpty(organizationName))
                throw new ArgumentNullException("organizationName", "Parameter organizationName cannot be null or emtpy.");

            if (!organizationName.Contains(@"\"))
                throw new ArgumentException(@"Parameter organizationName must have a folder separator slash \ ");

            this.logFileName = logFileName;
            this.organizationName = organizationName;
            // The organization folder is created first, then the Logger subfolder. The return
            // values are not checked here, so a failure shows only as console output.
            CreateNewFolder(AppDataFolderPath + this.organizationName); // create organization name in the AppData
            CreateNewFolder(LoggerFolder); // cretae logger sub-folder
        }
        /// <summary>
        /// Returns true when the folder already exists or was just created. Any exception is
        /// written to the console and gives false instead of propagating.
        /// </summary>
        public bool CreateNewFolder(string FolderSpec)
        {
            try
            {
                if (!Directory.Exists(FolderSpec))
                    Directory.CreateDirectory(FolderSpec);
                return true;
            }
            catch (UnauthorizedAccessException uae)
            {
                Console.WriteLine(uae.Message);
            }
            catch (ArgumentNullException ae)
            {
                Console.WriteLine(ae.Message);
            }
            catch (ArgumentException ae)
            {
                Console.WriteLine(ae.Message);
            }
            catch (PathTooLongException pe)
            {
                Console.WriteLine(pe.Message);
            }
            catch (DirectoryNotFoundException de)
            {
                Console.WriteLine(de.Message);
            }
            catch (IOException ioe)
            {
                Console.WriteLine(ioe.Message);
            }
            catch (NotSupportedException nse)
            {
                Console.WriteLine(nse.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;

        }
        public void WriteLine(string s)
        {
            // AppendText creates the file if it is absent, and the using block closes it after
            // each line, so nothing stays buffered between calls.
            using (StreamWriter sw = File.AppendText(LoggerFolder + logFileName))
            {
                sw.WriteLine(s);
            }
        }
    }
}
