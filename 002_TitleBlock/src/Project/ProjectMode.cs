/*
 * Classifies a path as ProjectWise when it begins with "pw:" (case-sensitive) and as file system
 * otherwise; GetFromFileSpec applies this to the stored project path.
 */
using TS = TitleBlock.Properties.Settings;

namespace TitleBlock.Project
{
    public static class ProjectMode
    {
        public enum Type { FileSystem, ProjectWise, None };
        
        public static Type GetFromPath(string path)
        {
            if (path.StartsWith("pw:")) return Type.ProjectWise;
            return Type.FileSystem;
        }

        public static Type GetFromFileSpec()
        {
            return GetFromPath(TS.Default.ProjectFileSpec);
        }
    }
}
