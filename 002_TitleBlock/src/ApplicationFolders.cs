/*
 * Resolves the folder the running assembly was loaded from, and its Resources subfolder beneath
 * it.
 */
using System.IO;
using System.Reflection;

namespace TitleBlock
{
    static class ApplicationFolders
    {
        internal static string AppResources => AppExecutable + @"\Resources";

        internal static string AppExecutable
        {
            get
            {
                string myCodebase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                // CodeBase is a file URI; LocalPath turns it into an ordinary file-system path.
                myCodebase = new System.Uri(myCodebase).LocalPath;
                return Path.GetDirectoryName(myCodebase);
            }
        }
    }
}
