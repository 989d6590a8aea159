/*
 * Loads a project CSV into a list of header names and rows of string cells, and links it to a
 * matching ProjectJson. The source is either a plain disk path or a document checked out through
 * PwBridge. The constructor picks a mode from the path. Each construct helper then creates the
 * file if allowed, sets SourcePath and LocalPath, parses the lines with PopulateFromFile, rejects
 * a File column whose entries belong to the other mode, and only then sets IsValid. Failures are
 * caught, stored in LastExceptionMessage and logged rather than thrown, so callers must check
 * IsValid; WriteDataTable, EnsureJsonFiles and TryCheckInOfFileColumn return early on an invalid
 * instance.
 */
using pwbridge.net;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace TitleBlock.Project.Legacy.CsvAndJsonSystem
{
    public class ProjectCsv : ProjectFileBase
    {
        /// <summary>
        /// Header names from the first non-empty line, trimmed, non-empty and distinct; their count
        /// is the width that every row is checked against and padded to.
        /// </summary>
        private List<string> Fields = new List<string>();
        /// <summary>
        /// One list per data line, each exactly FieldCount long, with blank or quote-only cells
        /// stored as null.
        /// </summary>
        private List<List<string>> Rows = new List<List<string>>();
        public int FieldCount { get { return Fields.Count; } }
        public int RowCount { get { return Rows.Count; } }
        /// <summary>
        /// Template copied when a missing document is created in the ProjectWise mode; it is
        /// expected as project.csv beside the application executable.
        /// </summary>
        public static string TemplateCsvPath = System.IO.Path.Combine(ApplicationFolders.AppExecutable, "project.csv");

        /// <summary>
        /// Blank lines are dropped before parsing, so the first non-empty line is the header even
        /// when the file opens with empty lines. Fields must be set before rows, because SetRows
        /// checks each row's width against FieldCount. An empty file leaves both lists empty.
        /// </summary>
        private void PopulateFromFile(string path)
        {
            var lines = File.ReadLines(path).Where(line => !string.IsNullOrEmpty(line)).ToList();
            SetFields(lines);
            SetRows(lines);
        }

        /// <summary>
        /// Compares the mode of SourcePath with the mode of each row's File cell, finding the
        /// column by name in any case. A CSV without a File column never reports mixing. For
        /// example, a file-system CSV whose File cell holds a ProjectWise path returns true.
        /// </summary>
        private bool ModeMixingPresentInFileColumn()
        {
            ProjectMode.Type mode = ProjectMode.GetFromPath(SourcePath);
            int fileIndex = Fields.FindIndex((string field) => { return field.ToLower() == "file"; });
            if (fileIndex < 0) { return false; }

            foreach (var row in Rows)
            {
                if (ProjectMode.GetFromPath(row[fileIndex]) != mode) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Resolves the project of the source directory and creates the document from
        /// TemplateCsvPath when it is missing and creation is allowed. It then turns the path into
        /// a moniker and a GUID, and checks the document out to a local copy that becomes
        /// LocalPath. Each failed step throws and is caught below, leaving IsValid false.
        /// </summary>
        private void ConstructForProjectWise(string sourcePath, ProjectFileParameters projFileParams)
        {
            try
            {
                // Handles filled in by the bridge calls below, in the order moniker array, single
                // moniker, document GUID.
                IntPtr urlMonikers = new IntPtr(), moniker = new IntPtr(), monikerGuid = new IntPtr();
                StringBuilder localFilePathSB = new StringBuilder(256);

                if (!ProjectCommon.TryGetProjectIdOfFileDirectory(sourcePath, out int projId))
                {
                    throw new Exception("Failed to get the project ID of the directory of " + sourcePath);
                }

                // Create a new CSV file if one does not already exist
                if (!PwBridge.DocumentExistsByFileName(projId, Path.GetFileName(sourcePath)))
                {
                    if (!projFileParams.CreateDocumentIfDoesNotExist)
                    {
                        throw new Exception("The document does not appear to exist with path of " + sourcePath);
                    }
                    
                    // Create an empty document
                    if (PwBridge.CreateNewDocument(projId, TemplateCsvPath, Path.GetFileName(sourcePath), "") <= 0) { 
                        throw new Exception("Failed to create new document with path of " + sourcePath);
                    }
                }

                // Get moniker
                if (!PwBridge.StringsToMonikers(new string[] { sourcePath }, ref urlMonikers))
                {
                    throw new Exception("Failed to get moniker from URI of " + sourcePath);
                }

                // Takes entry 0, the moniker for the single path passed in the array above.
                PwBridge.AccessArrayMoniker(urlMonikers, 0, ref moniker);

                // Get GUID from moniker
                if (!PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref monikerGuid))
                {
                    throw new Exception("Failed to get GUID from moniker with URI of " + sourcePath);
                }

                // Checkout the CSV file
                if (!PwBridge.Guid.DocumentCheckOut(monikerGuid, null, ref localFilePathSB))
                {
                    throw new Exception("Failed to check out document with URI of " + sourcePath);
                }

                // SourcePath keeps the repository URI used for mode checks, while LocalPath is the
                // checked-out copy that is parsed here and later overwritten by WriteDataTable.
                SourcePath = sourcePath;
                LocalPath = localFilePathSB.ToString();
                // This extension test is case-sensitive, so a local copy ending in .CSV fails when
                // the parameters require the extension.
                if(projFileParams.FileTypeExtensionRequired && !LocalPath.EndsWith(".csv"))
                {
                    throw new Exception("Local path of checked out file is not a CSV.");
                }
                PopulateFromFile(LocalPath);
                // The mode check has to follow parsing because it reads the File column of the
                // loaded rows.
                if (ModeMixingPresentInFileColumn()) { throw new Exception("Mode mixing has been detected. The file column contains a local file."); }

                // IsValid is set only after every step has succeeded; a failed instance may still
                // have SourcePath, LocalPath and parsed rows set.
                IsValid = true;
            }
            catch (Exception e) {
                LastExceptionMessage = e.Message;
                Program.LogEx(e);
            }
        }

        /// <summary>
        /// Works directly on the disk path, so SourcePath and LocalPath are the same. With the
        /// extension required, a name not ending in .csv returns with IsValid false and no message.
        /// A missing file is created empty when allowed; otherwise it also returns silently.
        /// </summary>
        private void ConstructForFileSystem(string sourcePath, ProjectFileParameters projFileParams)
        {
            try
            {
                if (projFileParams.FileTypeExtensionRequired && !sourcePath.EndsWith(".csv")) {
                    return;
                }

                // Create a new CSV file if one does not already exist
                if (!File.Exists(sourcePath))
                {
                    if (projFileParams.CreateDocumentIfDoesNotExist)
                    {
                        // Close releases the handle from File.Create so the file can be read
                        // straight after; an empty file parses to no fields and no rows.
                        File.Create(sourcePath).Close(); // Create empty file
                    }
                    else
                    {
                        return;
                    }
                }

                SourcePath = sourcePath;
                LocalPath = sourcePath;
                PopulateFromFile(sourcePath);

                if(ModeMixingPresentInFileColumn()) { throw new Exception("Mode mixing has been detected. The file column contains a ProjectWise document."); }

                IsValid = true;
            }
            catch (Exception e) { LastExceptionMessage = e.Message; Program.LogEx(e); }
        }

        /// <summary>
        /// Missing parameters fall back to ProjectFileParameters.Default(). The mode from the path
        /// picks the construct helper, and a mode other than FileSystem or ProjectWise leaves the
        /// instance invalid without a message.
        /// </summary>
        public ProjectCsv(string sourcePath, ProjectFileParameters projFileParams = null)
        {
            if(projFileParams == null) { projFileParams = ProjectFileParameters.Default(); }
            try
            {
                if (string.IsNullOrWhiteSpace(sourcePath)) { throw new Exception("Null or whitespace CSV source path."); }

                switch (ProjectMode.GetFromPath(sourcePath)) {
                    case ProjectMode.Type.FileSystem: ConstructForFileSystem(sourcePath, projFileParams); break;
                    case ProjectMode.Type.ProjectWise: ConstructForProjectWise(sourcePath, projFileParams); break;
                }
            }
            catch (Exception e) { LastExceptionMessage = e.Message; Program.LogEx(e); }
        }

        /// <summary>
        /// Splits the header on every comma with no quote handling, while rows use
        /// CSVUtilities.SplitLine. Each name is trimmed, and an empty name, as in A,,B, throws.
        /// </summary>
        private void SetFields(List<string> lineList)
        {
            Fields.Clear();
            if (lineList.Count == 0) { return; }

            string[] fields = lineList[0].Split(',');

            if (fields.Length == 0) { throw new Exception("Empty CSV fields"); }

            for (int i = 0; i < fields.Length; ++i)
            {
                fields[i] = fields[i].Trim();
                if (string.IsNullOrWhiteSpace(fields[i])) { throw new Exception("Null, empty, or whitespace field"); }
            }

            // Names are compared case-sensitively, so File and file may both appear, while A,A
            // throws.
            if (fields.GroupBy(v => v).Any(g => g.Count() > 1)) { throw new Exception("Duplicate field"); }

            // Fields is replaced only after every check passes, so a throw leaves it empty from
            // the Clear above.
            Fields = fields.ToList();
        }

        /// <summary>
        /// Turns every line after the header into a row of FieldCount cells. A row wider than the
        /// header throws. A narrower one is padded with null, so a,b under headers X,Y,Z becomes a,
        /// b, null, and whitespace cells become null.
        /// </summary>
        private void SetRows(List<string> lineList)
        {
            Rows.Clear();
            // A header-only file has no rows; an empty list also yields none, because the loop
            // below starts at 1.
            if (lineList.Count == 1) { return; }

            // Index starts at 1 to skip the field row
            for (int i = 1; i < lineList.Count; ++i)
            {
                List<string> row = new List<string>();
                string[] values = CSVUtilities.SplitLine(lineList[i]);

                if (values.Length > FieldCount) { throw new Exception("Row has more columns than there are fields"); }

                foreach (string value in values)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        row.Add(null);
                        continue;
                    }

                    string newStr = value;
                    // Matching outer quotes are stripped repeatedly, so ""x"" becomes x and a cell
                    // of four quotes shrinks to empty and is stored as null; a lone quote
                    // character stays as it is.
                    while(newStr.Length > 1 && newStr.First() == '"' && newStr.Last() == '"')
                    {
                        newStr = newStr.Remove(0, 1);
                        newStr = newStr.Remove(newStr.Length - 1, 1);
                    }
                    row.Add(string.IsNullOrWhiteSpace(newStr) ? null : newStr);
                }

                while (row.Count < FieldCount) row.Add(null);
                Rows.Add(row);
            }
        }

        /// <summary>
        /// Takes the field index first but looks up the row first; an index out of range throws
        /// from the list indexer.
        /// </summary>
        public string GetValue(int field, int row)
        {
            return Rows[row][field];
        }

        public string GetField(int field)
        {
            return Fields[field];
        }

        /// <summary>
        /// Builds nullable columns named after the headers in order, with one DataRow per parsed
        /// row. Null cells become DBNull. Returns null when there is no header, which callers treat
        /// as an empty CSV.
        /// </summary>
        public DataTable ToDataTable()
        {
            if (Fields.Count == 0) { return null; }

            DataTable dt = new DataTable();
            foreach (string field in Fields)
            {
                DataColumn dtCol = new DataColumn(field);
                dtCol.AllowDBNull = true;
                dt.Columns.Add(dtCol);
            }

            // For each row, add a row to the table
            foreach (List<string> values in Rows)
            {
                // Each row has FieldCount entries, so the array lines up with the columns one to
                // one.
                dt.Rows.Add(values.ToArray());
            }

            return dt;
        }

        /// <summary>
        /// Opens the ProjectJson tied to this CSV. If it is not valid and creation is requested, a
        /// JSON named from the CSV's file name is created and reopened. In the ProjectWise mode it
        /// comes from ProjectJson.TemplateJsonPath in the CSV's project; on disk it is an empty
        /// file beside the CSV. It is then filled with one Extracted entry per distinct File value.
        /// An existing valid JSON is synced through EnsureJsonFiles only when
        /// PopulateJsonIfItDoesNotMatchCsv is set.
        /// </summary>
        public ProjectJson OpenMatchingProjectJson(bool PopulateJsonIfItDoesNotMatchCsv, bool CreateJsonIfItDoesNotExist, bool NotifyOnCreation = true)
        {
            ProjectJson json = new ProjectJson(this);
            if(!json.IsValid && CreateJsonIfItDoesNotExist)
            {
                string desiredPath = ProjectJson.GetProjectBuilderPathFromCsvPath(Path.GetFileName(SourcePath));
                if (GetMode() == ProjectMode.Type.ProjectWise)
                {
                    IntPtr monikers = new IntPtr(), moniker = new IntPtr(), guid = new IntPtr();
                    int docId = 0, projId = 0;
                    // The four bridge steps resolve this CSV's moniker, GUID and then its document
                    // and project IDs. Only projId is used, so the JSON is created in the CSV's
                    // project, and a false result from the chain throws.
                    if (!TitleBlock.Utility.SuccessChain.BreakOnFirst(new Func<bool>[]
                    {
                        () => { return PwBridge.StringsToMonikers(new string[] { SourcePath }, ref monikers); },
                        () => { return PwBridge.AccessArrayMoniker(monikers, 0, ref moniker); },
                        () => { return PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref guid); },
                        () => { return PwBridge.GetDocumentIdsByGUID(guid, ref docId, ref projId); },
                    })) { throw new Exception("Failed to create matching ProjectWise JSON for the following CSV: " + SourcePath); }

                    PwBridge.CreateNewDocument(projId, ProjectJson.TemplateJsonPath, desiredPath, "");
                    json = new ProjectJson(this);
                    if (!json.IsValid) { throw new Exception("Failed to create matching ProjectWise JSON for the following CSV: " + SourcePath); }

                    PopulateEmptyJson(json);

                    // The notice goes to the host's message center at info priority and can be
                    // suppressed with NotifyOnCreation.
                    if (NotifyOnCreation) { Program.microstation.MessageCenter.AddMessage("The project JSON was not found. A new one has been created.", "", Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, true); }
                }
                else if (GetMode() == ProjectMode.Type.FileSystem)
                {
                    // On disk the JSON is created beside the CSV, then populated and written.
                    File.Create(Path.Combine(Path.GetDirectoryName(SourcePath), desiredPath)).Close();
                    json = new ProjectJson(this);
                    PopulateEmptyJson(json);
                    json.Write();
                }
                return json;
            }
            // Reached when the JSON could not be opened and creation was not requested; the
            // invalid instance is returned for the caller to check.
            if (!json.IsValid) { return json; }

            if (PopulateJsonIfItDoesNotMatchCsv) { EnsureJsonFiles(json); }
            return json;
        }

        /// <summary>
        /// Collects the File cell of every row in order, duplicates included; DBNull cells come
        /// back as null.
        /// </summary>
        private List<string> GetFileNamesFromDataTable(DataTable dataTable)
        {
            List<string> fileNames = new List<string>();
            for (int i = 0; i < dataTable.Rows.Count; ++i)
            {
                DataRow row = dataTable.Rows[i];
                fileNames.Add(row.Field<string>("File"));
            }
            return fileNames;
        }

        /// <summary>
        /// Adds one Extracted entry per distinct File value, in the order the HashSet yields them.
        /// Entries already in the JSON are not consulted, and blank File cells together add a
        /// single entry with a null Path.
        /// </summary>
        private void PopulateEmptyJson(ProjectJson json)
        {
            DataTable csvTable = ToDataTable();
            if (csvTable == null) { return; }

            HashSet<string> fileNames = new HashSet<string>(GetFileNamesFromDataTable(csvTable));
            foreach (string fileName in fileNames)
            {
                ProjectFileEntry projEntry = new ProjectFileEntry();
                projEntry.Path = fileName;
                projEntry.Status = ProjectStatuses.Extracted;
                json.ProjectData.Files.Add(projEntry);
            }
        }

        /// <summary>
        /// Brings the JSON file list in line with the CSV without removing anything. An empty list
        /// is filled wholesale and written. Otherwise each distinct CSV path missing from the JSON
        /// is added as Extracted, a matching Pending entry is moved to Extracted, and JSON entries
        /// with no CSV row stay as they are. The file is written only when something changed.
        /// </summary>
        private void EnsureJsonFiles(ProjectJson json)
        {
            if (!IsValid) { return; }

            if (json.ProjectData.Files.Count == 0)
            {
                PopulateEmptyJson(json);
                json.Write();
                return;
            }

            DataTable csvTable = ToDataTable();
            if(csvTable == null) { return; }
            HashSet<string> csvPaths = new HashSet<string>(GetFileNamesFromDataTable(csvTable));

            bool wroteChanges = false;
            ProjectData data = json.ProjectData;
            HashSet<string> newFiles = new HashSet<string>();
            foreach (string fileName in csvPaths)
            {
                // Paths are matched by exact, case-sensitive string equality.
                int jsonFileIndex = data.Files.FindIndex((ProjectFileEntry fileEntry) => { return fileEntry.Path == fileName; });
                if (jsonFileIndex >= 0)
                {
                    if(data.Files[jsonFileIndex].Status == ProjectStatuses.Pending)
                    {
                        data.Files[jsonFileIndex].Status = ProjectStatuses.Extracted;
                        wroteChanges = true;
                    }
                    continue;
                }
                newFiles.Add(fileName);
                wroteChanges = true;
            }

            foreach (string newFile in newFiles)
            {
                data.Files.Add(new ProjectFileEntry() { Path = newFile, Status = ProjectStatuses.Extracted });
            }

            if (wroteChanges) { json.Write(); }
        }

        /// <summary>
        /// Overwrites LocalPath through CSVUtilities.ToCSV and re-parses it, so Fields and Rows
        /// reflect what was written. The header and width rules of SetFields and SetRows apply to
        /// the new content, and a throw from them leaves this method.
        /// </summary>
        public void WriteDataTable(DataTable dt)
        {
            if (!IsValid) { return; }
            if (dt == null) { return; }
            CSVUtilities.ToCSV(dt, LocalPath);
            PopulateFromFile(LocalPath);
        }

        /// <summary>
        /// Checks in every document listed in the File column and reports all failures together in
        /// one error message. Returns true when there is nothing to do: an invalid CSV, file-system
        /// mode, an empty CSV or no File column. Returns false when any entry is not a ProjectWise
        /// path or fails to check in; for example, two entries with one failed check-in give one
        /// message naming that file and a false result.
        /// </summary>
        public bool TryCheckInOfFileColumn()
        {
            if (!IsValid) { return true; }
            if (GetMode() != ProjectMode.Type.ProjectWise) { return true; }

            // An empty CSV, or one without a File column, has no files to check in.
            DataTable csvTable = ToDataTable();
            if (csvTable == null || !csvTable.Columns.Contains("File")) { return true; }
            List<string> fileNames = GetFileNamesFromDataTable(csvTable);
            StringBuilder failureStr = new StringBuilder();
            foreach (var file in fileNames)
            {
                // This is just a sanity check, file URIs should be ProjectWise URIs
                if(ProjectMode.GetFromPath(file) != ProjectMode.Type.ProjectWise)
                {
                    // A non-ProjectWise entry is reported and skipped, and the loop goes on with
                    // the remaining files.
                    failureStr.AppendLine("Incorrect ProjectWise URI:" + file);
                }
                else if (!ProjectCommon.TryCheckIn(file)) { failureStr.AppendLine("Failed to check-in file: " + file); }
            }
            if(failureStr.Length > 0)
            {
                Program.microstation.MessageCenter.AddMessage("Failed to check-in some of the files in the CSV File column.", failureStr.ToString(), Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
                return false;
            }

            return true;
        }
    }
}
