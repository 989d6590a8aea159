/*
 * Wraps a DGN file as a project file, and the constructor picks file-system or ProjectWise setup
 * from the path prefix. A local file must exist and end in .dgn (in any case), and it serves as
 * both source and local path. A ProjectWise document is checked out, and its local copy must end
 * in .dgn. Errors never leave the constructor: the message goes to LastExceptionMessage, it is
 * logged, and IsValid stays false.
 */
using System;
using System.IO;

namespace TitleBlock.Project
{
    public class ProjectDgn : ProjectFileBase
    {
        private void ConstructForFileSystem(string sourcePath)
        {
            try
            {
                if(!File.Exists(sourcePath))
                    throw new Exception("DGN file doesn't exist.");
                if(!sourcePath.ToLower().EndsWith(".dgn"))
                    throw new Exception("Path is not a DGN file.");

                SourcePath = sourcePath;
                LocalPath  = sourcePath;
                IsValid    = true;
            }
            catch (Exception ex)
            {
                LastExceptionMessage = ex.Message;
                Program.LogEx(ex);
            }
        }

        private void ConstructForProjectWise(string sourcePath)
        {
            try
            {
                ProjectCommon.CheckOut(sourcePath, out var outLocalPath);

                if(!outLocalPath.ToLower().EndsWith(".dgn"))
                {
                    // Frees the document just checked out before rejecting it.
                    ProjectCommon.TryFree(sourcePath);
                    throw new Exception("Local path of checked out file is not a DGN.");
                }

                SourcePath = sourcePath;
                LocalPath  = outLocalPath;
                IsValid    = true;
            }
            catch (Exception ex)
            {
                LastExceptionMessage = ex.Message;
                Program.LogEx(ex);
            }
        }

        public ProjectDgn(string path)
        {
            switch (ProjectMode.GetFromPath(path))
            {
                case ProjectMode.Type.FileSystem:   ConstructForFileSystem(path);   break;
                case ProjectMode.Type.ProjectWise:  ConstructForProjectWise(path);  break;
            }
        }
    }
}
