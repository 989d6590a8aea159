/*
 * Opens a tbproj project file holding JSON project data, by the same steps as the CSV loader. It
 * picks the mode from the path, creates the file when missing and allowed, checks out a local copy
 * in the ProjectWise mode, reads the data, rejects a File column holding the other mode's paths,
 * and only then sets IsValid. Errors are caught into LastExceptionMessage and logged, so callers
 * check IsValid before using Data. Data stays null when reading never happened.
 */
using Newtonsoft.Json;
using pwbridge.net;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace TitleBlock.Project
{
    public class TitleBlockProjectFile : ProjectFileBase
    {
        /// <summary>
        /// Stored without the dot; the checks below lower-case the path first, so .TBPROJ also
        /// passes.
        /// </summary>
        public static string FileExtensionType = "tbproj";
        public static string TemplateTbprojPath = Path.Combine(ApplicationFolders.AppExecutable, "project." + FileExtensionType);
        public TitleBlockProjectData Data { get; set; }

        /// <summary>
        /// Compares the File column of each table against the mode of SourcePath, finding the
        /// column by name in any case. No tables means no mixing, and a table without a File column
        /// ends the check with false.
        /// </summary>
        private bool ModeMixingPresentInFileColumn() 
        {
            if(Data.Tables.Count == 0) { return false; }

            ProjectMode.Type mode = ProjectMode.GetFromPath(SourcePath);
            foreach (var table in Data.Tables)
            {
                int fileIndex = table.Fields.FindIndex((ProjectTableField field) => { return field.Name.ToLower() == "file"; });
                if (fileIndex < 0) { return false; }
                foreach (string value in table.Fields[fileIndex].Values)
                {
                    if(ProjectMode.GetFromPath(value) != mode) { return true; }
                }
            }
            return false;
        }

        private void ConstructForProjectWise(string sourcePath, ProjectFileParameters projFileParams)
        {
            try
            {
                IntPtr urlMonikers = new IntPtr(), moniker = new IntPtr(), monikerGuid = new IntPtr();
                StringBuilder localFilePathSB = new StringBuilder(256);

                // Already have encoded characters issue
                if (sourcePath.Contains("&space;")) { throw new Exception("Encoded characters in string are not supported " + sourcePath); }

                if (!ProjectCommon.TryGetProjectIdOfFileDirectory(sourcePath, out int projId))
                {
                    throw new Exception("Failed to get the project ID of the directory of " + sourcePath);
                }

                // Create a new project document if one does not already exist
                if (!PwBridge.DocumentExistsByFileName(projId, Path.GetFileName(sourcePath)))
                {
                    if (!projFileParams.CreateDocumentIfDoesNotExist)
                    {
                        throw new Exception("The document does not appear to exist with path of " + sourcePath);
                    }

                    // A missing document is made from TemplateTbprojPath in the directory's
                    // project under the source file name; a result of zero or less counts as
                    // failure.
                    if (PwBridge.CreateNewDocument(projId, TemplateTbprojPath, Path.GetFileName(sourcePath), "") <= 0)
                    {
                        throw new Exception("Failed to create new document with path of " + sourcePath);
                    }
                }

                // Get moniker
                if (!PwBridge.StringsToMonikers(new string[] { sourcePath }, ref urlMonikers))
                {
                    throw new Exception("Failed to get moniker from URI of " + sourcePath);
                }

                PwBridge.AccessArrayMoniker(urlMonikers, 0, ref moniker);

                // Get GUID from moniker
                if (!PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref monikerGuid))
                {
                    throw new Exception("Failed to get GUID from moniker with URI of " + sourcePath);
                }

                // Checkout the project document
                if (!PwBridge.Guid.DocumentCheckOut(monikerGuid, null, ref localFilePathSB))
                {
                    throw new Exception("Failed to check out document with URI of " + sourcePath);
                }

                SourcePath = sourcePath;
                // SourcePath stays the repository path used for mode checks, while LocalPath is
                // the checked-out copy that ReadFromFile and Write use.
                LocalPath = localFilePathSB.ToString();
                if (projFileParams.FileTypeExtensionRequired && !LocalPath.ToLower().EndsWith("." + FileExtensionType))
                {
                    throw new Exception("Local path of checked out file is not a " + FileExtensionType.ToUpper());
                }

                Data = TitleBlockProjectData.ReadFromFile(LocalPath);
                // Null is possible because deserializing JSON text such as null returns null
                // rather than throwing.
                if (Data == null) { throw new Exception("Failed to read the project data of " + sourcePath); }

                if (ModeMixingPresentInFileColumn()) { throw new Exception("Mode mixing has been detected. The file column contains a local file."); }

                IsValid = true;
            }
            catch (Exception e)
            {
                LastExceptionMessage = e.Message;
                Program.LogEx(e);
            }
        }

        /// <summary>
        /// On disk, a wrong extension, or a missing file when creation is not allowed, returns with
        /// IsValid false and no message. A missing file is otherwise created by writing serialized
        /// default data.
        /// </summary>
        private void ConstructForFileSystem(string sourcePath, ProjectFileParameters projFileParams)
        {
            try
            {
                if (projFileParams.FileTypeExtensionRequired && !sourcePath.ToLower().EndsWith("." + FileExtensionType))
                {
                    return;
                }

                // Create a new project file if one does not already exist
                if (!File.Exists(sourcePath))
                {
                    if (projFileParams.CreateDocumentIfDoesNotExist)
                    {
                        TitleBlockProjectData.WriteToFile(sourcePath, new TitleBlockProjectData()); // Create empty file
                    }
                    else
                    {
                        return;
                    }
                }

                SourcePath = sourcePath;
                LocalPath = sourcePath;
                Data = TitleBlockProjectData.ReadFromFile(LocalPath);
                if(Data == null) { throw new Exception("Failed to read the project data of " + sourcePath); }

                if (ModeMixingPresentInFileColumn()) { throw new Exception("Mode mixing has been detected. The file column contains a ProjectWise document."); }

                IsValid = true;
            }
            catch(Exception e)
            {
                LastExceptionMessage = e.Message;
                Program.LogEx(e);
            }
        }

        /// <summary>
        /// Falls back to default parameters and dispatches on the path's mode; an empty or
        /// whitespace path is recorded as an error instead of thrown.
        /// </summary>
        public TitleBlockProjectFile(string sourcePath, ProjectFileParameters projFileParams = null)
        {
            if (projFileParams == null) { projFileParams = ProjectFileParameters.Default(); }
            try
            {
                if (string.IsNullOrWhiteSpace(sourcePath)) { throw new Exception("Null or whitespace project source path."); }

                switch (ProjectMode.GetFromPath(sourcePath))
                {
                    case ProjectMode.Type.FileSystem: ConstructForFileSystem(sourcePath, projFileParams); break;
                    case ProjectMode.Type.ProjectWise: ConstructForProjectWise(sourcePath, projFileParams); break;
                }
            }
            catch (Exception e) { LastExceptionMessage = e.Message; Program.LogEx(e); }
        }

        /// <summary>
        /// Overwrites LocalPath with the whole serialized Data. It does nothing on an invalid
        /// instance, and an exception from writing reaches the caller.
        /// </summary>
        public void Write()
        {
            if (!IsValid) { return; }
            TitleBlockProjectData.WriteToFile(LocalPath, Data);
        }
    }
}
