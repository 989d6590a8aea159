/*
 * Loads and saves the JSON companion file of a project CSV. ProjectJson derives the companion's
 * path from the CSV's source path. It then either reads the file straight from disk or, for a
 * ProjectWise path, checks the document out and reads the local copy. ProjectData is the
 * serialized content: file entries, cell indices, a pending flag and a version string.
 * Construction failures are caught, stored in LastExceptionMessage and logged, so callers test
 * IsValid instead of catching. Write saves ProjectData back to LocalPath, which in ProjectWise
 * mode is the checked-out copy.
 */
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using Newtonsoft.Json;
using pwbridge.net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Controls;
using System.Windows.Forms;

namespace TitleBlock.Project.Legacy.CsvAndJsonSystem {
    /// <summary>
    /// These are static fields rather than constants, so the values are read at run time and can be
    /// reassigned.
    /// </summary>
    public class ProjectStatuses {
        public ProjectStatuses()                                     {                                            }
        public static string Pending                                = "Pending Extraction";
        public static string Extracted                              = "Extracted";
        public static string Error                                  = "Error";
    }
    public class ProjectFileEntry {
        public string                     Path                       {  get; set; }
        public string                     Status                     {  get; set; }
        public ProjectFileEntry()                                    {                    }
    }

  
    public class ProjectData {
        public bool                       PendingChanges             { get; set; } = false;
        /// <summary>
        /// A zero-length file is not deserialized. It yields defaults: PendingChanges false,
        /// TitleBlockVersion "N/A" and empty lists. FileInfo.Length throws FileNotFoundException
        /// for a missing file, so callers check existence first, as ConstructForFileSystem does.
        /// </summary>
        public static ProjectData ReadFromFile(string path) {
            if (new FileInfo(path).Length > 0) {
                return JsonConvert.DeserializeObject<ProjectData>(File.ReadAllText(path));
            }
            return new ProjectData();
        }
        public static void WriteToFile(string path, ProjectData projData) {
            try                                                      { var json = JsonConvert.SerializeObject(projData, Newtonsoft.Json.Formatting.Indented); File.WriteAllText(path, json); }
            catch (System.Exception exception)                       { throw exception;                           }
        }
        /// <summary>
        /// These initializers also supply the values for members absent from a JSON file, because
        /// Json.NET only sets properties that appear in the text.
        /// </summary>
        public string                     TitleBlockVersion          { get; set; } = "N/A";
        public List<ProjectFileEntry>     Files                      { get; set; } = new List<ProjectFileEntry>();
        public List<int>                  UnsynchedCellIndices       { get; set; } = new List<int>();
    }



    public class ProjectJson : ProjectFileBase {
        /// <summary>
        /// Example: "C:\proj\site.csv" becomes "C:\proj\site-builder.json". Every occurrence of
        /// ".csv" in the string is replaced, not only the extension.
        /// </summary>
        public static string GetProjectBuilderPathFromCsvPath(string csvPath)                   { return csvPath.Replace(".csv", "-builder.json"); }
        public ProjectData ProjectData                              { get; private set;         }
        /// <summary>
        /// On success, SourcePath and LocalPath are set to the same disk path and the object is
        /// marked valid. On any failure IsValid is not set here, and the message is stored instead.
        /// </summary>
        private void ConstructForFileSystem(string sourcePath) {
            try {
                if (!File.Exists(sourcePath))                        { throw new System.Exception("Path does not exist: " + sourcePath);          }
                ProjectData                                          = ProjectData.ReadFromFile(sourcePath);
                base.SourcePath                                      = sourcePath;
                base.LocalPath                                       = sourcePath;
                base.IsValid                                         = true;
            }
            catch (System.Exception exception)                       { base.LastExceptionMessage = exception.Message; TitleBlock.Program.LogEx(exception); }
        }
        /// <summary>
        /// StringsToMonikers, GetDocumentGuidFromMoniker and DocumentCheckOut are each checked and
        /// throw on failure, so later steps never run with a handle that was not filled. The
        /// checkout writes a local file path into buffer. That path is read from and kept as
        /// LocalPath, while SourcePath stays the ProjectWise URI.
        /// </summary>
        private void ConstructForProjectWise(string sourcePath) {
            try {
                IntPtr monikers                                      = default(IntPtr);
                IntPtr moniker                                       = default(IntPtr);
                IntPtr guid                                          = default(IntPtr);
                StringBuilder buffer                                 = new StringBuilder(256);
                if (!PwBridge.StringsToMonikers(new string[] { sourcePath }, ref monikers))         { throw new System.Exception("Failed to get moniker from URI of " + sourcePath); }
                PwBridge.AccessArrayMoniker(monikers, 0, ref moniker);
                if (!PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref guid))                   { throw new System.Exception("Failed to get GUID from moniker with URI of " + sourcePath); }
                if (!PwBridge.Guid.DocumentCheckOut(guid, null, ref buffer))                        { throw new System.Exception("Failed to check out document with URI of " + sourcePath); }
                ProjectData                                          = ProjectData.ReadFromFile(buffer.ToString());
                base.SourcePath                                      = sourcePath;
                base.LocalPath                                       = buffer.ToString();
                base.IsValid                                         = true;
            }
            catch (System.Exception exception)                       { base.LastExceptionMessage = exception.Message; TitleBlock.Program.LogEx(exception); }
        }
        /// <summary>
        /// The path comes from the CSV's SourcePath: "proj.csv" gives "proj-builder.json", and a
        /// path without ".csv", such as "proj", gives "proj-builder.json" by appending. The mode is
        /// decided from the JSON path. With an invalid CSV, or a mode other than FileSystem or
        /// ProjectWise, nothing is loaded and ProjectData stays null.
        /// </summary>
        public ProjectJson(ProjectCsv projCsv) {
            if (!projCsv.IsValid)                                   { return; }
            var jsonPath = string.Empty;
            if (projCsv.SourcePath.Contains(".csv"))                { jsonPath = projCsv.SourcePath.Replace(".csv", "-builder.json"); } // Can derive filename if it has .csv extension.
            else                                                    { jsonPath = projCsv.SourcePath + "-builder.json";                }
            switch (ProjectMode.GetFromPath(jsonPath)) {
                case ProjectMode.Type.FileSystem:                   { ConstructForFileSystem(jsonPath);                               return; }
                case ProjectMode.Type.ProjectWise:                  { ConstructForProjectWise(jsonPath);                              return; }
            }
        }
        /// <summary>
        /// The lists are copied with ToList, so adding or removing entries in one object does not
        /// affect the other; the ProjectFileEntry objects themselves are shared. Both objects must
        /// already have a loaded ProjectData.
        /// </summary>
        public void SetProjectDataFromOtherJson(ProjectJson json) {
            this.ProjectData.TitleBlockVersion                       = json.ProjectData.TitleBlockVersion;
            this.ProjectData.PendingChanges                          = json.ProjectData.PendingChanges;
            this.ProjectData.Files                                   = json.ProjectData.Files.ToList();
            this.ProjectData.UnsynchedCellIndices                    = json.ProjectData.UnsynchedCellIndices.ToList();
        }
        /// <summary>
        /// Does nothing for an object that failed to load. Otherwise it overwrites LocalPath, which
        /// in ProjectWise mode is the checked-out copy, not the server document.
        /// </summary>
        public void Write() {
            if (!IsValid)                                            { return; }
            ProjectData.WriteToFile(LocalPath, ProjectData);
        }
        /// <summary>
        /// Resolves to "project-builder.json" in the application's executable folder.
        /// </summary>
        public static string TemplateJsonPath                        = Path.Combine(ApplicationFolders.AppExecutable, GetProjectBuilderPathFromCsvPath("project.csv"));
    }
}
