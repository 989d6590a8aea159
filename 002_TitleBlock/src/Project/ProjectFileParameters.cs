/*
 * Options for opening a project file; Default returns the initialiser values, which require the
 * extension and do not create documents.
 */
namespace TitleBlock.Project
{
    public class ProjectFileParameters
    {
        public bool FileTypeExtensionRequired { get; set; } = true;
        public bool CreateDocumentIfDoesNotExist { get; set; } = false;

        public static ProjectFileParameters Default()
        {
            return new ProjectFileParameters();
        }
    }
}
