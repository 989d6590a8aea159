/*
 * Manages the active project's list of DGN files and extracts title block EC data from them into
 * the project file. Entries come from the saved project, drag and drop, a Windows file dialog or a
 * ProjectWise picker. Extract marks the list-selected entries. DrawingExtractor reads instances of
 * every configured schema from every model of those files into per-schema CSV lines and deletes
 * older rows of files extracted again. PopulateProjectFileTable then appends the parsed rows to
 * the matching project tables. Each entry's status (Pending, Error, Extracted) decides which
 * entries can be cleared and whose rows are replaced, and entries flagged IsSelected are written
 * back when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Bentley.Interop.MicroStationDGN;
using TitleBlock.Project;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DataFormats = System.Windows.DataFormats;
using Button = System.Windows.Controls.Button;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.DgnPlatformNET.Elements;
using pwbridge.net;
using TitleBlock.Utility;
using TitleBlock.Project.Transitionary;
using Bentley.ECObjects.Schema;

namespace TitleBlock
{
    public partial class ProjectDrawings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One result per schema for a run: the first CSV line is the header and every later line
        /// is one title block instance from any extracted file.
        /// </summary>
        public class TitleBlockExtractionResult
        {
            public string SchemaName { get; set; } = string.Empty;
            public List<string> CsvLines { get; set; } = new List<string>();
        }

        /// <summary>
        /// Set once in the constructor to a collection whose change handler drives the Clear and
        /// Extract buttons.
        /// </summary>
        public ObservableCollection<ProjectFileEntry> ProjectFileEntries { get; }
        public ObservableCollection<ProjectFileEntry> ExistingProjectFileEntries { get; set; }
        /// <summary>
        /// Builds the entry collection with a handler that runs on every add or remove, not on
        /// status changes of entries already in it.
        /// </summary>
        private ObservableCollection<ProjectFileEntry> GetNewProjectFileEntriesCollection()
        {
            var collection = new ObservableCollection<ProjectFileEntry>();
            collection.CollectionChanged += (sender, args) =>
            {
                // Both buttons start disabled and are turned back on at the first entry that is
                // not Extracted, so an empty list or an all-Extracted list leaves them off.
                ClearFiles.IsEnabled = false;
                Extractor.IsEnabled = false;
                foreach (var item in sender as ObservableCollection<ProjectFileEntry>)
                {
                    if (item.Status != ProjectStatuses.Extracted)
                    {
                        ClearFiles.IsEnabled = true;
                        Extractor.IsEnabled = true;
                        break;
                    }
                }
            };
            return collection;
        }
        /// <summary>
        /// Cleared at the start of each DrawingExtractor run and then read by
        /// PopulateProjectFileTable, so it only holds the latest run's data.
        /// </summary>
        public List<TitleBlockExtractionResult> TitleBlockExtractions { get; private set; } = new List<TitleBlockExtractionResult>();

        public ProjectDrawings()
        {
            InitializeComponent();
            DataContext = this;
            listboxfiles.AllowDrop = true;

            ProjectFileEntries = GetNewProjectFileEntriesCollection();

            // Project files are loaded only from a valid active project; otherwise the window
            // closes.
            if (ProjectManagement.IsActiveProjectValid())
            {
                ProjectManagement.GetActiveProjectData().Files.ForEach(file =>
                {
                    ProjectFileEntries.Add(file);
                });
            }
            else
            {
                Close();
            }

            // Entries already Extracted when the window opened; Extract adds those it extracts.
            // Their old table rows are deleted before the new rows are saved.
            ExistingProjectFileEntries = new ObservableCollection<ProjectFileEntry>();
            AddExtractedToExistingEntries();
        }

        /// <summary>
        /// The Contains check keeps repeated runs from adding the same entry twice.
        /// </summary>
        private void AddExtractedToExistingEntries()
        {
            foreach (var entry in ProjectFileEntries.Where(x => x.Status == ProjectStatuses.Extracted && !ExistingProjectFileEntries.Contains(x)))
            {
                ExistingProjectFileEntries.Add(entry);
            }
        }

        private void CustomWindowHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listboxfiles_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Only paths ending in .dgn, in any letter case, are added. A path already in the list is
        /// skipped by an exact, case-sensitive match, and new entries start as Pending.
        /// </summary>
        private void LoadFilesIntoDwgList(string[] files)
        {
            foreach (var file in files)
            {
                if (file.ToLower().EndsWith(".dgn"))
                {
                    if (!ProjectFileEntries.Any(entry => entry.Path == file))
                    {
                        ProjectFileEntries.Add(new ProjectFileEntry()
                        {
                            Path = file,
                            Status = ProjectStatuses.Pending,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same as the array overload but with no extension filter, for paths returned by the
        /// ProjectWise picker.
        /// </summary>
        private void LoadFilesIntoDwgList(List<string> files)
        {
            foreach (var file in files)
            {
                if (!ProjectFileEntries.Any(entry => entry.Path == file))
                {
                    ProjectFileEntries.Add(new ProjectFileEntry()
                    {
                        Path = file,
                        Status = ProjectStatuses.Pending,
                    });
                }
            }
        }

        private void listboxfiles_Drop(object sender, DragEventArgs e)
        {
            string[] filesTemp = (string[])e.Data.GetData(DataFormats.FileDrop);
            LoadFilesIntoDwgList(filesTemp);
        }

        /// <summary>
        /// Deletes every row whose File column equals the path, in every table of the active
        /// project, and then writes the project. Rows are matched by position: the index of a
        /// matching File value is removed from each field of that table.
        /// </summary>
        private void RemoveEntryFromProjectFile(string path)
        {
            var titleBlockProjectFile = ProjectManagement.GetActiveProject();
            List<int> indices = new List<int>();
            foreach (var table in titleBlockProjectFile.Data.Tables)
            {
                foreach (var field in table.Fields)
                {
                    if (field.Name == "File")
                    {
                        for (int i = 0; i < field.Values.Count; ++i)
                        {
                            if (field.Values[i].Equals(path))
                            {
                                indices.Add(i);
                            }
                        }

                        foreach (var cell in table.Fields)
                        {
                            // Removing from the highest index down keeps the lower indices valid;
                            // for matches at 1 and 3, index 3 goes first, then 1. Fields shorter
                            // than the index are skipped.
                            for (int i = indices.Count - 1; i >= 0; --i)
                            {
                                if (cell.Values.Count > indices[i])
                                {
                                    cell.Values.RemoveAt(indices[i]);
                                }
                            }
                        }
                    }
                }
                // Cleared per table, because row positions in one table say nothing about another.
                indices.Clear();
            }

            ProjectManagement.WriteActiveProject();
        }

        private void WriteFileEntriesToProjectFile()
        {
            // Only entries flagged IsSelected are saved; the rest are left out of the project's
            // file list.
            ProjectManagement.GetActiveProjectData().Files = ProjectFileEntries.Where(x => x.IsSelected).ToList();
            ProjectManagement.WriteActiveProject();
        }

        /// <summary>
        /// Merges each run result into the project table with the same schema, creating the table
        /// if none exists, then saves the project. Nothing happens without a valid active project.
        /// </summary>
        private void PopulateProjectFileTable()
        {
            if (!ProjectManagement.IsActiveProjectValid())
            {
                return;
            }
            var titleBlockProjectFile = ProjectManagement.GetActiveProject();

            foreach (var extraction in TitleBlockExtractions)
            {
                int tableIndex = titleBlockProjectFile.Data.Tables.FindIndex(tbl => tbl.Schema == extraction.SchemaName);
                ProjectTable table;
                if (tableIndex == -1)
                {
                    table = new ProjectTable();
                    table.Schema = extraction.SchemaName;
                    titleBlockProjectFile.Data.Tables.Add(table);
                }
                else
                {
                    table = titleBlockProjectFile.Data.Tables[tableIndex];
                }

                var extractionResult = CsvExtraction.ExtractFromCsvLines(extraction.CsvLines);
                // Fields are matched by position, not by name: a table with 3 fields and a result
                // with 5 gets new fields at positions 3 and 4, named from the result's header.
                for (int i = table.Fields.Count; i < extractionResult.Fields.Count; ++i)
                {
                    table.Fields.Add(new ProjectTableField()
                    {
                        Name = extractionResult.Fields[i]
                    });
                }

                // Values are appended column by column, so each field grows by the number of
                // parsed rows; with 2 rows, field i gets rows[0][i] then rows[1][i].
                for (int i = 0; i < extractionResult.Fields.Count; ++i)
                {
                    for (int j = 0; j < extractionResult.Rows.Count; ++j)
                    {
                        table.Fields[i].Values.Add(extractionResult.Rows[j][i]);
                    }
                }
            }

            // When no active schema is set, the first table with a non-blank schema becomes
            // active.
            if (string.IsNullOrWhiteSpace(titleBlockProjectFile.Data.ActiveSchema))
            {
                if (titleBlockProjectFile.Data.Tables.Count > 0)
                {
                    var table = titleBlockProjectFile.Data.Tables.Find(tbl => !string.IsNullOrWhiteSpace(tbl.Schema));
                    if (table != null)
                    {
                        titleBlockProjectFile.Data.ActiveSchema = table.Schema;
                    }
                }
            }

            ProjectManagement.WriteActiveProject();
            Active.InfoMessage("PROJECT DATA SAVED TO PROJECT FILE.");
        }

        private void listboxfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RemoveSelected.IsEnabled = listboxfiles.SelectedItems.Count > 0;
        }

        private void UIProject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WriteFileEntriesToProjectFile();
        }

        private void ClearFiles_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot so entries can be removed while looping. Extracted entries
            // stay, along with their table rows.
            foreach (var entry in ProjectFileEntries.Where(entry => entry.Status != ProjectStatuses.Extracted).ToList())
            {
                ProjectFileEntries.Remove(entry);
            }
        }

        /// <summary>
        /// Reads title block data from every entry flagged IsSelected. Invalid DGNs, or DGNs whose
        /// file system or ProjectWise mode differs from the project's, get an error and Error
        /// status without being opened. Readable files fill TitleBlockExtractions, and failures are
        /// gathered into a single message shown at the end.
        /// </summary>
        private void DrawingExtractor()
        {
            string message;
            message = "BEGIN EXTRACTING TB DATA";
            Active.InfoMessage(message);
            Program.Log(message);

            TitleBlockExtractions.Clear();

            var allFileErrors = new List<Tuple<string, string>>();
            foreach (var entry in ProjectFileEntries)
            {
                if (entry.IsSelected)
                {
                    // Defaults to the active file; it is replaced below when the entry is some
                    // other file.
                    DgnFile file = Program.ActiveDgnFile;

                    var fileErrors = new List<Tuple<string, string>>();

                    void AddError(string fileName, string error)
                    {
                        fileErrors.Add(new Tuple<string, string>(fileName, error));
                    }

                    // Errors found before opening still reach the error list and set the Error
                    // status, because the dispose action below is only built for readable files.
                    var projDgn = new ProjectDgn(entry.Path);

                    if (!projDgn.IsValid)
                    {
                        AddError(entry.Path, $"DGN is invalid: {projDgn.LastExceptionMessage}");
                    }
                    else if (projDgn.GetMode() != ProjectManagement.GetActiveProject().GetMode())
                    {
                        if (projDgn.GetMode() == ProjectMode.Type.FileSystem)
                        {
                            AddError(entry.Path, $"Mixed mode is not supported. DGN has a local file path while the project has a ProjectWise path.");
                        }
                        else if (projDgn.GetMode() == ProjectMode.Type.ProjectWise)
                        {
                            AddError(entry.Path, $"Mixed mode is not supported. DGN has a ProjectWise path while the project has a local path.");
                        }
                        else
                        {
                            AddError(entry.Path, $"Unknown file path.");
                        }
                    }
                    else
                    {
                        bool isActiveFile = true;

                        // Paths are compared case-insensitively. Any other file is opened
                        // read-only and released by the dispose action.
                        if (!projDgn.LocalPath.ToLower().Equals(Program.microstation.ActiveDesignFile.FullName.ToLower()))
                        {
                            isActiveFile = false;
                            file = ECDataUtilities.OpenDgnFile(projDgn.LocalPath, DgnFileOpenMode.ReadOnly);
                        }

                        // The dispose action sets the entry's status (Error when reading throws),
                        // releases a non-active file and frees the ProjectWise copy, even when
                        // reading throws. The exception still ends the whole run in Extract.
                        var isRead = false;
                        using (var onDispose = ActionsOnDispose.Create(
                            () =>
                            {
                                if (fileErrors.Count != 0 || !isRead)
                                {
                                    allFileErrors.AddRange(fileErrors);
                                    entry.Status = ProjectStatuses.Error;
                                }
                                else
                                {
                                    entry.Status = ProjectStatuses.Extracted;
                                }

                                if (file != null
                                    && !isActiveFile)
                                {
                                    file.Release();

                                    if (projDgn.GetMode() == ProjectMode.Type.ProjectWise)
                                    {
                                        projDgn.TryFree();
                                    }
                                }
                            }))
                        {
                            // Search classes are looked up once per file and schema, then reused
                            // for every model.
                            var classBySchemaList = new List<Tuple<string, IECClass[]>>();
                            foreach (var schema in ApplicationSettings.Deserialized.Schema)
                            {
                                var searchClasses = ECDataUtilities.GetSearchClasses(schema.name, file);
                                classBySchemaList.Add(new Tuple<string, IECClass[]>(schema.name, searchClasses));
                            }

                            foreach (var model in file.GetModelIndexCollection())
                            {
                                foreach (var classBySchema in classBySchemaList)
                                {
                                    List<string> grid = null;
                                    TitleBlockExtractionResult tbExtract;
                                    var createFieldNamesColumn = true;
                                    var addNewTbExtract = false;
                                    // A schema's result carries across files and models, so each
                                    // schema gets one header and rows from all files.
                                    int tbExtractIndex = TitleBlockExtractions.FindIndex(extract => extract.SchemaName == classBySchema.Item1);
                                    if (tbExtractIndex==-1)
                                    {
                                        tbExtract = new TitleBlockExtractionResult()
                                        {
                                            SchemaName = classBySchema.Item1
                                        };
                                        grid = tbExtract.CsvLines;
                                        addNewTbExtract = true;
                                    }
                                    else
                                    {
                                        tbExtract = TitleBlockExtractions[tbExtractIndex];
                                        grid = tbExtract.CsvLines;
                                        // The result already has its header line, so only rows are
                                        // added.
                                        createFieldNamesColumn = false;
                                    }

                                    StatusInt mdlStatus = 0;
                                    ModelId modelId = file.FindModelIdByName(model.Name);
                                    // Each model is loaded by the id found from its name.
                                    DgnModel rootModel = file.LoadRootModelById(out mdlStatus, modelId);
                                    var instances = ECDataUtilities.GetInstances(classBySchema.Item2, rootModel);
                                    if (instances != null)
                                    {
                                        foreach (IDgnECInstance titleBlockInstance in instances)
                                        {
                                            // The header is rebuilt for each instance but only
                                            // stored for the first one, so later instances are
                                            // expected to list their properties in the same order.
                                            string gridHeader = $"File,Model,";
                                            // Values are quoted, so a comma in one stays in its
                                            // column.
                                            string gridRow = $"{CSVUtilities.QuoteValue(entry.Path)},";
                                            gridRow += $"{CSVUtilities.QuoteValue(rootModel.ModelName)},";

                                            foreach (IECPropertyValue propertyValue in titleBlockInstance)
                                            {
                                                gridRow += CSVUtilities.QuoteValue(propertyValue.StringValue) + ",";
                                                gridHeader += propertyValue.Property.Name + ",";
                                            }
                                            // The element id is written unquoted; the model
                                            // description and logical name that follow are quoted.
                                            gridRow += titleBlockInstance.Element.ElementId.ToString() + ",";
                                            ModelInfo modelInfo = rootModel.GetModelInfo();
                                            gridRow += CSVUtilities.QuoteValue(modelInfo.Description) + ",";
                                            gridRow += CSVUtilities.QuoteValue(modelInfo.DefaultRefLogical) + ",";
                                            // Every row ends with five fixed columns. Non-sheet
                                            // models fill the last two with NA. Example:
                                            // "a.dgn","Default",<values>,1234,"desc","logical",NA,NA.
                                            if (modelInfo.ModelType == DgnModelType.Sheet)
                                            {
                                                SheetDefinition sheetDefinition = modelInfo.GetSheetDefinition();
                                                gridRow += CSVUtilities.QuoteValue(sheetDefinition.SheetName) + ",";
                                                // The last column takes no trailing comma, matching
                                                // the header, which ends at SheetSeq.
                                                gridRow += sheetDefinition.SheetNumber.ToString();
                                            }
                                            else
                                            {
                                                gridRow += "NA,";
                                                gridRow += "NA";
                                            }

                                            gridHeader += "ElementId,Description,Logical,SheetNo,SheetSeq";

                                            if (createFieldNamesColumn)
                                            {
                                                grid.Add(gridHeader);
                                                createFieldNamesColumn = false;
                                            }

                                            grid.Add(gridRow);
                                        }

                                        // A new result is kept only when it received lines.
                                        // Otherwise it is dropped, and the next model or file
                                        // creates a fresh one for that schema.
                                        if (addNewTbExtract && grid.Count > 0)
                                        {
                                            TitleBlockExtractions.Add(tbExtract);
                                        }
                                    }
                                }
                            }
                            // Set only after all models are read, so the dispose action marks the
                            // entry Extracted only when reading finished.
                            isRead = true;
                        }
                    }
                }
            }

            // Runs for every entry that was Extracted when the window opened or by an earlier
            // run, whether or not it was selected this run; one that failed this run keeps its
            // rows.
            foreach (var entry in ProjectFileEntries)
            {
                // Entries are matched to earlier extractions by exact path.
                var existingEntry = ExistingProjectFileEntries.FirstOrDefault(x => x.Path.Equals(entry.Path));
                if(existingEntry != null && entry.Status == ProjectStatuses.Extracted)
                {
                    // Deletes the file's rows from every table before PopulateProjectFileTable
                    // appends the new ones, so a file extracted again has only its latest rows.
                    RemoveEntryFromProjectFile(existingEntry.Path);
                }
            }

            WriteFileEntriesToProjectFile();

            // One line per error, listing the file path and its reason.
            if (allFileErrors.Count > 0)
            {
                var errorMessage = "The following file/s were not extracted.\n\n";
                foreach (var error in allFileErrors)
                {
                    errorMessage += $"{error.Item1} - Reason: {error.Item2}" + "\n";
                }
                MessageBox.Show(errorMessage);
            }


            // Refresh is needed because status changes on existing entries don't raise the
            // collection's change handler.
            listboxfiles.Items.Refresh();
            message = "END EXTRACTING TB DATA";
            Active.InfoMessage(message);
            Program.Log(message);
        }

        /// <summary>
        /// Only ever sets the flag, so entries selected in earlier runs stay marked and are
        /// extracted again.
        /// </summary>
        public void SetExtractionPreference()
        {
            foreach (var item in listboxfiles.SelectedItems)
            {
                (item as ProjectFileEntry).IsSelected = true;
            }
        }

        /// <summary>
        /// Order matters: entries are marked, then read and their old rows removed, then the new
        /// rows are appended and saved, and only then are the entries recorded as existing. An
        /// exception at any step skips the steps after it.
        /// </summary>
        private void Extract()
        {
            try
            {
                SetExtractionPreference();

                DrawingExtractor();

                PopulateProjectFileTable();

                // The rows this run appended are replaced by the next run, as for entries that
                // were Extracted when the window opened.
                AddExtractedToExistingEntries();

                // Set here because status changes during extraction don't trigger the collection
                // handler that drives these buttons.
                ClearFiles.IsEnabled = false;

                Extractor.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // The exception is reported in the MicroStation message center and logged, then
                // swallowed, so the window stays open.
                string errorMsg = "Exception thrown in Extract: " + ex.Message;
                Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
                Program.LogEx(ex);
            }
        }

        private void Extractor_Click(object sender, RoutedEventArgs e)
        {
            Extract();
        }

        /// <summary>
        /// Does the same as the Extract button.
        /// </summary>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            Extract();
        }

        private void OpenFilesFromWindows()
        {
            // The property is set in the constructor, so this only matters if the dialog is opened
            // before that.
            if (ProjectFileEntries == null)
            {
                Active.InfoMessage("Missing List Details - unable to perform file open.");
                return;
            }

            // Configure the OpenFileDialog and set its properties  
            var dlg = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "cad files (*.dgn)|*.dgn",
            };

            // Display OpenFileDialog by calling ShowDialog method  
            var result = dlg.ShowDialog();

            // Cancelling the dialog adds nothing.
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            LoadFilesIntoDwgList(dlg.FileNames);
        }
        private void OpenFilesFromProjectWise()
        {
            var fileList = new List<string>();

            // The picker fills fileList; a false status means nothing was chosen, and nothing is
            // added.
            var status = PwBridge.SelectDocumentsWithDialog(fileList);

            if (!status)
            {
                return;
            }

            LoadFilesIntoDwgList(fileList);
        }

        private void OpenFiles_Click(object sender, RoutedEventArgs e)
        {
            // The source of new files follows the project mode; any other mode adds nothing.
            var projectMode = ProjectMode.GetFromFileSpec();
            switch (projectMode)
            {
                case ProjectMode.Type.FileSystem:
                    OpenFilesFromWindows();
                    break;
                case ProjectMode.Type.ProjectWise:
                    OpenFilesFromProjectWise();
                    break;
            }
        }

        private void RemoveSelected_Click(object sender, RoutedEventArgs e)
        {
            // The selected items are copied first, so removals work from a fixed list.
            List<ProjectFileEntry> entries = new List<ProjectFileEntry>();
            foreach (var item in listboxfiles.SelectedItems)
            {
                entries.Add(item as ProjectFileEntry);
            }

            foreach (var entry in entries)
            {
                // Only Extracted entries have rows in the project tables; other entries are just
                // dropped from the list.
                if(entry.Status == ProjectStatuses.Extracted)
                {
                    RemoveEntryFromProjectFile(entry.Path);
                }
                ProjectFileEntries.Remove(entry);
            }
        }
    }
}
