/*
 * Display texts for three extraction states: pending, extracted and error.
 */
namespace TitleBlock.Project
{
    public class ProjectStatuses
    {
        public static string Pending = "Pending Extraction";
        public static string Extracted = "Extracted";
        public static string Error = "Error";
    }
}
