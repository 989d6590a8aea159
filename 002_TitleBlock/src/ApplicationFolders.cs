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
                int pos = myCodebase.ToLower().IndexOf("file:///");
                if (pos >= 0) myCodebase = myCodebase.Substring(pos + 8, myCodebase.Length - (pos + 8));
                // Returns the folder holding the assembly, not the assembly file.
                return Path.GetDirectoryName(myCodebase);
            }
        }
    }
}
