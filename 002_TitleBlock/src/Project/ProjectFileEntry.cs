/*
 * Plain row record for a project file: path, status text and selection flag.
 */
namespace TitleBlock.Project
{
    public class ProjectFileEntry
    {
        public string Path { get; set; } = "";
        public string Status { get; set; } = "";
        public bool IsSelected { get; set; }
    }
}
