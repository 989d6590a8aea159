/*
 * Shows the active title-block project's active table in an editable grid and writes its values
 * back into DGN models: model description, logical name, sheet name and number, and the properties
 * of matching element instances. Project state lives in ProjectManagement, and the grid is bound
 * to a DataView of a DataTable built from the active ProjectTable. GetDataTableFromDataGrid
 * returns a fresh copy of that view on every call, so bulk edits change the copy and then rebind
 * the grid to it. Any edit sets CsvValueChanged, and a cell edit is also written to a backup
 * project; SaveProject pushes the grid back into the project file. Syncing runs a background
 * thread that hands each row's DGN work to the dispatcher one row at a time.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WPF;
using pwbridge.net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TitleBlock.ProjectWise;
using WinForms = System.Windows.Forms;
using TitleBlock.Xml;
using TitleBlock.Project;

namespace TitleBlock
{
	/// <summary>
	/// Interaction logic for TitleBlockUC.xaml
	/// </summary>
	public partial class MainUC : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Attached to the MicroStation host in the constructor; detached and disposed in
		/// UI_Closed.
		/// </summary>
		WPFInteropHelper wpfInteropHelper;
		/// <summary>
		/// Starts with an empty handler, so OnPropertyChanged can raise the event without a null
		/// check even when nothing is bound.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (e, g) => { };
		/// <summary>
		/// False while the constructor runs and set to true only after all startup loading has
		/// finished.
		/// </summary>
		private bool isInitialized { get; set; }

		public List<string> titleblocklist { get; private set; }

		/*
		* Public methods are included to enable binding elements of the UI
		* to their values (INotifyPropertyChanged).  Throughout the class,
		* one will see the OnPropertyChanged function called to update the
		* UI with the current state of the variable bound in XAML.
		*/

		public bool IsProjectWiseInitialized
		{
			// Set once in the constructor from ProjectWiseManagement.InitializeSupport.
			// NewProject_Click reads it to decide whether to offer a source choice or go straight
			// to the file system.
			get => _isProjectWiseInitialized;
			private set
			{
				// Raises the change notification only when the value actually changes, so bindings
				// are not refreshed needlessly.
				if (_isProjectWiseInitialized != value)
				{
					_isProjectWiseInitialized = value;
					OnPropertyChanged(nameof(IsProjectWiseInitialized));
				}
			}
		}

		private bool _isProjectWiseInitialized = false;

		/// <summary>
		/// Text shown on the shoji screen while the modal ProjectDrawings editor is open.
		/// </summary>
		public string IsWaitingForBuilderMessage => "Waiting for Builder to close...";

		/// <summary>
		/// Bound overlay text. The sync threads change it only through BeginInvokeAndWait, so the
		/// setter always runs on the UI thread.
		/// </summary>
		public string ShojiScreenMessage
		{
			get => _shojiScreenMessage;
			set
			{
				if (value != _shojiScreenMessage)
				{
					_shojiScreenMessage = value;
					OnPropertyChanged(nameof(ShojiScreenMessage));
				}
			}
		}
		private string _shojiScreenMessage = "One moment...";
		/// <summary>
		/// Raised around long operations and lowered afterwards; EditProject_Click also lowers it
		/// in its catch, so an exception does not leave the overlay up.
		/// </summary>
		public bool IsShojiScreenUp
		{
			get => _isShojiScreenUp;
			set
			{
				if (_isShojiScreenUp != value)
				{
					_isShojiScreenUp = value;
					OnPropertyChanged(nameof(IsShojiScreenUp));
				}
			}
		}
		private bool _isShojiScreenUp = false;


		/// <summary>
		/// Dirty flag for grid edits not yet saved. SetModifiedState sets it. SaveProject and
		/// ActiveProject_TextChanged clear it. Close, new, open, check-in, discipline switch, edit
		/// and both sync buttons check it before they act.
		/// </summary>
		public bool CsvValueChanged
		{
			get => _csvValueChanged;
			set
			{
				if (_csvValueChanged != value)
				{
					_csvValueChanged = value;
					OnPropertyChanged(nameof(CsvValueChanged));
				}
			}
		}
		private bool _csvValueChanged = false;



		/// <summary>
		/// Computed with no backing field, so the UI only learns of a new value when
		/// UpdateReadOnlyBindings raises the notification by hand.
		/// </summary>
		public bool IsProjectWiseProject => ProjectManagement.IsActiveProjectValid() && ProjectManagement.GetActiveProject().GetMode() == ProjectMode.Type.ProjectWise;

		public void UpdateReadOnlyBindings()
		{
			OnPropertyChanged(nameof(IsProjectWiseProject));
		}

		private void PopulateModifiedCellPropertiesFromTable(ProjectTable table)
		{
		}
		private void DisplayModifiedCellProperties()
		{
		}



		/// <summary>
		/// Replaced on every selection change by the cells just added, not by the whole selection.
		/// OpenModel_Click and DeleteSelectedRow act only when it holds exactly one cell.
		/// </summary>
		private List<DataGridCellInfo> LastSelectedCells = new List<DataGridCellInfo>();
		/// <summary>
		/// Cleared whenever a project is created or opened, or when the grid ends up empty.
		/// SynchProjectCSVRow_TryGetCellIfHighlighted searches it by flattened cell index.
		/// </summary>
		private List<ModifiedCellProperties> ModifiedCellProperties = new List<ModifiedCellProperties>();

		public MainUC()
		{
			isInitialized = false;

			// DataContext is set before InitializeComponent, so the XAML bindings to this window's
			// properties resolve as soon as the elements are created.
			this.DataContext = this;
			InitializeComponent();
			// lblProgress doubles as the name of the current column view. DisplayGeneralColumnView
			// looks this starting name up in the schema's views.
			this.lblProgress.Content = "GeneralFields";

			// The window is shown first and then attached to the MicroStation application as a
			// hosted window.
			this.Show();
			wpfInteropHelper = new WPFInteropHelper(this);
			wpfInteropHelper.Attach(Program.App, true, "TitleBlock");

			// Loads the project path saved in the application settings, if there is one.
			bool bReload = ProjectManagement.TryLoadActiveProjectFromFileSpec();
			if (bReload)
			{
				// PendingChanges is set when a cell edit goes to the backup and cleared on save or
				// close, so a true value here means the window last closed without saving.
				if (ProjectManagement.GetActiveProject().Data.PendingChanges)
				{
					BackupRecoveryPrompt("TitleBlock was last closed unexpectedly before the project was saved. \nWould you like to recover the lost changes?");
					// Reloads because accepting recovery overwrites the local project file with
					// the backup's data.
					bReload = ProjectManagement.TryLoadActiveProjectFromFileSpec(); //reload the csv in case changes from the backup were recovered
				}

				if (bReload)
				{
					PopulateProjectSpecificData();
				}
			}

			// Always populate schema from apps settings and not backup.
			PopulateSectionNames();

			// A non-empty saved path that failed to load is reported, then cleared so the next
			// start does not retry it.
			if (!bReload && !string.IsNullOrWhiteSpace(TitleBlock.Properties.Settings.Default.ProjectFileSpec))
			{
				MessageBox.Show("Failed to load the last active project: " + TitleBlock.Properties.Settings.Default.ProjectFileSpec + "\n\nReason: " + ProjectManagement.LastExceptionMessage);
				TitleBlock.Properties.Settings.Default.ProjectFileSpec = "";
			}

			IsProjectWiseInitialized = ProjectWiseManagement.InitializeSupport(false);

			UpdateReadOnlyBindings();

			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			versionLabel.Content = $"Title Block - {version.Major}.{version.Minor}.{version.Build}";

			isInitialized = true;
		}

		/// <summary>
		/// Yes saves before returning, No returns without saving, and Cancel is left to the caller.
		/// Callers treat Cancel, or anything other than Yes, as a reason to abort.
		/// </summary>
		public MessageBoxResult SavePrompt(string message)
		{
			MessageBoxResult result = MessageBox.Show(message, "Save Project", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (result == MessageBoxResult.Yes)
				SaveProject();
			return result;
		}

		/// <summary>
		/// On Yes, and only when a valid backup exists, writes the backup's data over the active
		/// project's local file, reloads it, clears PendingChanges and writes the project again so
		/// the prompt is not repeated. On No, both files are left as they are.
		/// </summary>
		public MessageBoxResult BackupRecoveryPrompt(string message)
		{
			MessageBoxResult result = MessageBox.Show(message, "Recover Project", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

			if (result == MessageBoxResult.Yes)
			{
				if (ProjectManagement.IsActiveProjectBackupValid())
				{
					TitleBlockProjectData.WriteToFile(ProjectManagement.GetActiveProject().LocalPath, ProjectManagement.GetActiveProjectBackup().Data);

					if (ProjectManagement.TryLoadActiveProjectFromFileSpec())
					{
						TitleBlockProjectFile activeProject = ProjectManagement.GetActiveProject();
						activeProject.Data.PendingChanges = false;
						ProjectManagement.WriteActiveProject();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The window has no system title bar, so the dark strips are used to drag it. DragMove
		/// requires the left mouse button to be down, so other buttons are ignored.
		/// </summary>
		private void WpControlsStrip_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove is only valid while the left button is pressed, so other buttons are
			// ignored.
			if (e.ChangedButton == MouseButton.Left)
				this.DragMove();
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			// Cancel in the save prompt keeps the window open. No closes the window and drops the
			// unsaved grid edits.
			if (CsvValueChanged)
			{
				if (MessageBoxResult.Cancel == SavePrompt("The current project has unsaved changes. Would you like to save before closing?"))
				{
					return;
				}
			}

			if (ProjectManagement.IsActiveProjectValid())
			{
				// Clears PendingChanges before closing, so the next start does not offer backup
				// recovery.
				ProjectManagement.GetActiveProject().Data.PendingChanges = false;
				ProjectManagement.WriteActiveProject();
			}

			this.Close();
		}

		private void SearchTermTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				string txt = ((TextBox)sender).Text;
				// An empty or whitespace search is handled here because
				// FilterDataGridBySearchString throws on such input.
				if (string.IsNullOrWhiteSpace(txt))
				{
					// A cleared search shows the rows that an earlier search hid.
					for (int rowCount = 0; rowCount < dgvSheet.Items.Count; ++rowCount)
					{
						DataGridRow row = GetRow(rowCount);
						if (row != null)
						{
							row.Visibility = Visibility.Visible;
						}
					}
					return;
				}
				FilterDataGridBySearchString(txt);
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		private void ButtonHelp_Click(object sender, RoutedEventArgs e)
		{
			// Opens the help file from the application's resource folder through the shell's
			// default handler.
			Process.Start(ApplicationFolders.AppResources + "\\" + ApplicationSettings.HelpFileName);
		}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			About about = new About();
			about.Show();
		}

		/// <summary>
		/// Hides the section picker and Apply button, then shows them again only if some visible
		/// column's header contains "sectionnumber". The header match is case-sensitive.
		/// </summary>
		private void ToggleSectionNumberControls()
		{
			SectionComboBox.Visibility = Visibility.Collapsed;
			SectionTextBlock.Visibility = Visibility.Collapsed;
			buttonApply.Visibility = Visibility.Collapsed;


			foreach (var cell in dgvSheet.Columns)
			{
				if (cell.Header != null && cell.Header.ToString().Contains("sectionnumber") && cell.Visibility == Visibility.Visible)
				{
					SectionComboBox.Visibility = Visibility.Visible;
					SectionTextBlock.Visibility = Visibility.Visible;
					buttonApply.Visibility = Visibility.Visible;
					return;
				}
			}
		}

		/// <summary>
		/// Reloads the active project from its saved path each time, so the grid shows what is on
		/// disk, not earlier unsaved edits. A load failure is shown, thrown and then logged by the
		/// catch. A missing table or a table with no rows leaves the grid unbound.
		/// </summary>
		public void PopulateDataGridFromCsv()
		{
			try
			{
				// Creating datagrid from csv
				if (!ProjectManagement.TryLoadActiveProjectFromFileSpec())
				{
					dgvSheet.ItemsSource = null;
					MessageBox.Show("Invalid Project File: " + ProjectManagement.LastExceptionMessage);
					throw new Exception("Invalid Project File: " + ProjectManagement.LastExceptionMessage);
				}

				DataTable dataTable;
				if (ProjectManagement.GetActiveProjectTable() != null)
				{
					dataTable = ProjectManagement.GetActiveProjectTable().ToDataTable();
				}
				else
				{
					dgvSheet.ItemsSource = null;
					ModifiedCellProperties.Clear();
					return;
				}

				if (dataTable == null || dataTable.Rows.Count == 0)
				{
					dgvSheet.ItemsSource = null;
					ModifiedCellProperties.Clear();
					return;
				}

				// Cell selection is required by SelectCellsByIndexes, which throws for any other
				// SelectionUnit.
				dgvSheet.ItemsSource = dataTable.DefaultView;
				dgvSheet.SelectionUnit = DataGridSelectionUnit.Cell;

				foreach (DataGridColumn column in dgvSheet.Columns)
				{
					// The file, model and element id columns identify each row's model and
					// element, so they are made read-only.
					if ((string)column.Header == "File" || (string)column.Header == "Model" || (string)column.Header == "ElementId")
					{
						column.IsReadOnly = true;
						continue;
					}
				}

				ToggleSectionNumberControls();
				// Reapplies the column view named in lblProgress, because rebinding the grid
				// resets column visibility.
				DisplayGeneralColumnView((string)lblProgress.Content);
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}

		}

		private void OpenModel_Click(object sender, RoutedEventArgs e)
		{
			// Acts only when the last selection change added exactly one cell.
			if (LastSelectedCells.Count == 1)
			{
				DataGridCellInfo cell = LastSelectedCells.First();
				DataGridRow row = (DataGridRow)dgvSheet.ItemContainerGenerator
									.ContainerFromItem(cell.Item);

				if (row == null)
				{
					Program.microstation.MessageCenter.AddMessage("Unable to open the DGN. Reason: Null DataGridRow", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
					return;
				}

				DataTable dTable = GetDataTableFromDataGrid();
				if (dTable == null)
				{
					return;
				}

				// Columns 0 and 1 of each row hold the DGN document and the model name. The row's
				// container index selects the row in the copied table, which ToTable builds in the
				// view's display order.
				string[] strRow = dTable.Rows[row.GetIndex()].ItemArray.Select(x => x.ToString()).ToArray();
				string docFile = strRow[0];//0
				string modelName = strRow[1];//1

				TitleBlock.Project.ProjectDgn projectFile = new TitleBlock.Project.ProjectDgn(docFile);
				if (!projectFile.IsValid)
				{
					Program.microstation.MessageCenter.AddMessage("Unable to open the DGN. Reason: " + projectFile.LastExceptionMessage, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
					return;
				}

				// Compares paths without regard to case. If the DGN is already active, only the
				// model is switched; otherwise the file is opened first and the model activated in
				// it.
				if (projectFile.LocalPath.ToLower().Equals(Program.microstation.ActiveDesignFile.FullName.ToLower()))
				{
					Program.microstation.ActiveDesignFile.Models[modelName].Activate();
				}
				else
				{
					Program.microstation.OpenDesignFile(projectFile.LocalPath, false, MsdV7Action.msdV7ActionAskUser);
					Program.microstation.ActiveDesignFile.Models[modelName].Activate();
				}
			}
		}

		private void CollapseGridColumns(List<string> columnNames)
		{
			// Collapses the first min(name count, column count) columns. With 12 table columns and
			// 10 grid columns, columns 0 to 9 are collapsed.
			int count = columnNames.Count > dgvSheet.Columns.Count ? dgvSheet.Columns.Count : columnNames.Count;

			//hide all columns until we know which ones to show
			for (int i = 0; i < count; ++i)
			{
				dgvSheet.Columns[i].Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Uses each field's position in the table's column list as the grid column index. Fields
		/// that are not in the table or are past the last grid column are skipped. Element id
		/// columns are set to Hidden, which keeps their layout space, and all other listed fields
		/// are made Visible.
		/// </summary>
		private void ShowGridColumns(List<string> columnNames, List<string> fieldNames)
		{
			//next show the ones that should be shown
			foreach (string name in fieldNames)
			{
				int index = columnNames.IndexOf(name);
				if (index < 0 || index >= columnNames.Count() || index >= dgvSheet.Columns.Count)
				{
					continue;
				}
				if (name.ToLower().Contains("elementid"))
				{
					dgvSheet.Columns[index].Visibility = Visibility.Hidden;
				}
				else
				{
					dgvSheet.Columns[index].Visibility = Visibility.Visible;
				}
			}
		}

		private void DisplayGeneralColumnView(string name)
		{
			// Every column is collapsed first. If the active table's schema is not found in the
			// settings, all columns stay collapsed, but the label is still updated to the view
			// name.
			List<string> columnNames = GetColumnNames();

			CollapseGridColumns(columnNames);

			if (ApplicationSettings.TryFindSchemaByName(ProjectManagement.GetActiveProjectTable().Schema, out ApplicationSettingsSchema schema))
			{
				List<string> fieldNames = schema.View.Find((view) => view.name == name).FieldName;

				ShowGridColumns(columnNames, fieldNames);
			}

			lblProgress.Content = name;
		}
		/// <summary>
		/// Returns true only when the user confirms a file. SaveFileDialog.OpenFile creates or
		/// opens the chosen file, and the stream is handed to the action and then closed. If the
		/// action throws, the stream is closed before the exception is rethrown.
		/// </summary>
		bool OnTbprojSaveFile(Action<WinForms.SaveFileDialog, Stream> action)
		{
			Stream fileStream;
			WinForms.SaveFileDialog saveFileDialog = new WinForms.SaveFileDialog();
			saveFileDialog.Filter = "tbproj files (*.tbproj)|*.tbproj";
			saveFileDialog.FilterIndex = 2;
			saveFileDialog.RestoreDirectory = true;
			if (saveFileDialog.ShowDialog() == WinForms.DialogResult.OK && (fileStream = saveFileDialog.OpenFile()) != null)
			{
				try
				{
					action(saveFileDialog, fileStream);
					fileStream.Close();
					return true;
				}
				catch (Exception e)
				{
					fileStream.Close();
					throw e;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns an empty string when the dialog is cancelled; callers treat empty as "no file
		/// chosen".
		/// </summary>
		string OpenSingleTbprojFileFromWindows()
		{
			WinForms.OpenFileDialog fileDialog = new WinForms.OpenFileDialog();
			fileDialog.Multiselect = false;
			fileDialog.Filter = "tbproj files (*.tbproj)|*.tbproj";
			if (fileDialog.ShowDialog() == WinForms.DialogResult.OK)
			{
				return fileDialog.FileName;
			}
			return string.Empty;
		}

		/// <summary>
		/// Does nothing without an active project. The ProjectDrawings dialog is modal, so callers
		/// resume only after it closes.
		/// </summary>
		void OpenProjectDrawingsAsEditor()
		{
			if (!ProjectManagement.IsActiveProjectValid())
			{
				return;
			}
			ProjectDrawings prd = new ProjectDrawings();
			prd.ShowDialog();
		}

		/// <summary>
		/// Collects the "File" column of every row, in row order, including duplicates.
		/// </summary>
		List<string> GetFileNamesFromDataTable(DataTable dataTable)
		{
			List<string> fileNames = new List<string>();
			for (int rowCount = 0; rowCount < dataTable.Rows.Count; ++rowCount)
			{
				DataRow row = dataTable.Rows[rowCount];
				fileNames.Add(row.Field<string>("File"));
			}
			return fileNames;
		}

		bool OpenProjectFromWindows()
		{
			// https://stackoverflow.com/questions/443618/what-is-the-c-sharp-equivalent-of-vb-nets-openfiledialog
			string fileName = OpenSingleTbprojFileFromWindows();
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}
			// The project becomes active only if the file parses as a valid project; otherwise the
			// reason is shown and false is returned.
			TitleBlockProjectFile projectFile = new TitleBlockProjectFile(fileName);
			if (projectFile.IsValid)
			{
				ProjectManagement.SetActiveProject(projectFile);
				return true;
			}
			MessageBox.Show("Invalid Project File: " + projectFile.LastExceptionMessage);
			return false;

		}

		/// <summary>
		/// Empty names are ignored. InvalidateVisual makes the window re-render after the bound
		/// value changes.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (!String.IsNullOrEmpty(propertyName))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				this.InvalidateVisual();
			}
		}

		private void UI_Closed(object sender, EventArgs e)
		{
			wpfInteropHelper.Detach();
			wpfInteropHelper.Dispose();
		}

		#region Cell data modification

		public delegate void BackgroundCallback();

		/// <summary>
		/// Queues the action on the window's dispatcher and blocks the calling thread until it has
		/// run. The cast to BackgroundCallback is needed because BeginInvoke takes an untyped
		/// Delegate.
		/// </summary>
		void BeginInvokeAndWait(Action action)
		{
			Dispatcher.BeginInvoke((BackgroundCallback)action.Invoke).Wait();
		}



		/// <summary>
		/// The backup lives at the source path plus the backup extension and is created if it does
		/// not exist. An invalid backup is only reported and logged, and the edit is not backed up.
		/// </summary>
		void WriteModifiedCellToBackupFiles(int row, int col, string editText)
		{
			TitleBlockProjectFile activeProj = ProjectManagement.GetActiveProject();
			TitleBlockProjectFile backupProj = new TitleBlockProjectFile(
				activeProj.SourcePath + ProjectCommon.BackupFileExtension,
				new ProjectFileParameters() { FileTypeExtensionRequired = false, CreateDocumentIfDoesNotExist = true });

			// Send the error to the application log
			if (!backupProj.IsValid)
			{
				Program.microstation.MessageCenter.AddMessage(backupProj.LastExceptionMessage,
					"", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);

				// Log the error
				Program.Log(backupProj.LastExceptionMessage);
				return;
			}
			DataTable dataTable = GetDataTableFromDataGrid();
			if (dataTable == null)
			{
				return;
			}
			// The cell is set by hand because the grid's copy does not yet hold the committed text
			// while the edit is ending.
			dataTable.Rows[row][col] = editText;
			// Updates the backup table with the same schema as the active table, writes the backup
			// and checks it in. Only a successful check-in marks PendingChanges on the active
			// project, which triggers the recovery prompt at the next start.
			backupProj.Data.Tables.Find((table) => table.Schema == activeProj.Data.GetActiveTable().Schema).UpdateFromDataTable(dataTable);

			backupProj.Write();

			if (backupProj.TryCheckIn())
			{
				ProjectManagement.GetActiveProjectData().PendingChanges = true;
				ProjectManagement.WriteActiveProject(false);
			}
		}
		#endregion

		private void DgvSheet_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// Holds only the cells added by this change; cells that stay selected from earlier are
			// not included.
			LastSelectedCells = e.AddedCells.ToList<DataGridCellInfo>();
		}
		private void SetModifiedState()
		{
			CsvValueChanged = true;
		}

		/// <summary>
		/// The committed text reaches the bound view through the grid's own binding; this handler
		/// flags the project as modified and writes the edit into the backup. Editors that are not
		/// a TextBox return before that.
		/// </summary>
		private void dgvSheet_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// The column's display position is used as its index in the copied table, together
			// with the row container's index.
			try
			{
				DataTable dataTable = GetDataTableFromDataGrid();
				if (dataTable == null)
				{
					return;
				}
				int row = e.Row.GetIndex();
				int col = e.Column.DisplayIndex;

				string oldValue = dataTable.Rows[row][col].ToString();

				//get the new text value
				TextBox columnEdit = e.EditingElement as TextBox;
				if (columnEdit == null)
				{
					return;
				}
				string editText = columnEdit.Text;

				//we are about to change things, mark the project as modified
				SetModifiedState();
				WriteModifiedCellToBackupFiles(row, col, editText);
			}
			catch (Exception loadException)
			{
				Program.LogEx(loadException);
			}
		}

		/// <summary>
		/// Shows the fields of the chosen view and stores its name in lblProgress, so later rebinds
		/// restore the same view.
		/// </summary>
		private void ViewMenuItemClickEvent(MenuItem item, List<string> fields)
		{
			this.lblProgress.Content = (string)item.Header;
			var columnNames = GetColumnNames();
			CollapseGridColumns(columnNames);
			ShowGridColumns(columnNames, fields);

			ToggleSectionNumberControls();

		}
		/// <summary>
		/// Rebuilds the context menu from the fixed commands and then adds one entry per view in
		/// the active table's schema. Each handler captures its own view, because a foreach
		/// variable is scoped to each pass.
		/// </summary>
		private void PopulateContextViewMenu()
		{
			if (!ProjectManagement.IsActiveProjectValid())
			{
				return;
			}
			ViewMenu.Items.Clear();
			ViewMenu.Items.Add(SelectColumn);
			ViewMenu.Items.Add(ApplySection);
			ViewMenu.Items.Add(CopyDown);
			ViewMenu.Items.Add(IncrementColumn);
			ViewMenu.Items.Add(DeleteRow);
			ViewMenu.Items.Add(CtxSeparator);
			ViewMenu.Items.Add(OpenModel);

			ProjectTable projectTable = ProjectManagement.GetActiveProjectTable();
			if (projectTable == null)
			{
				return;
			}
			if (ApplicationSettings.TryFindSchemaByName(projectTable.Schema, out ApplicationSettingsSchema schema))
			{
				foreach (ApplicationSettingsSchemaView view in schema.View)
				{
					MenuItem viewMenuItem = new MenuItem();
					viewMenuItem.Header = view.name;
					viewMenuItem.Click += (sender, args) =>
					{
						ViewMenuItemClickEvent(viewMenuItem, view.FieldName);
					};

					ViewMenu.Items.Add(viewMenuItem);
				}
			}
		}

		/// <summary>
		/// Builds the same per-view entries as PopulateContextViewMenu, but for the top menu, after
		/// the open-model command.
		/// </summary>
		private void PopulateViewMenu()
		{
			if (!ProjectManagement.IsActiveProjectValid())
			{
				return;
			}
			TBView.Items.Clear();
			TBView.Items.Add(OpenModelView);

			ProjectTable projectTable = ProjectManagement.GetActiveProjectTable();
			if (projectTable == null)
			{
				return;
			}

			if (ApplicationSettings.TryFindSchemaByName(projectTable.Schema, out ApplicationSettingsSchema schema))
			{
				foreach (ApplicationSettingsSchemaView view in schema.View)
				{
					MenuItem viewMenuItem = new MenuItem();
					viewMenuItem.Header = view.name;
					viewMenuItem.Click += (sender, args) =>
					{
						ViewMenuItemClickEvent(viewMenuItem, view.FieldName);
					};

					TBView.Items.Add(viewMenuItem);
				}
			}
		}

		/// <summary>
		/// Flattens every section group from the application settings into one combo list, in
		/// settings order.
		/// </summary>
		private void PopulateSectionNames()
		{
			SectionComboBox.Items.Clear();
			foreach (var section in ApplicationSettings.GARTATORSectionNames)
				foreach (var option in section.SectionName)
					SectionComboBox.Items.Add(option);
		}

		/// <summary>
		/// Unhooks the selection handler while filling the list and setting the index, so neither
		/// step triggers a discipline switch. It is hooked back at the end.
		/// </summary>
		private void PopulateDisciplines()
		{
			// Bypass OnDisciplineChangedEvent
			DisciplineComboBox.SelectionChanged -= OnDisciplineChangedEvent;
			DisciplineComboBox.Items.Clear();

			if (ProjectManagement.IsActiveProjectValid())
			{
				TitleBlockProjectData data = ProjectManagement.GetActiveProjectData();
				ProjectTable activeTable = data.GetActiveTable();

				foreach (var table in data.Tables)
				{
					if (ApplicationSettings.TryFindSchemaByName(table.Schema, out ApplicationSettingsSchema schema))
					{
						// Only tables whose schema is found in the settings get an entry.
						DisciplineComboBox.Items.Add(new DisciplineComboBoxObject(schema));
					}
				}
				if (activeTable != null)
				{
					// The selected index is the active table's position in data.Tables, which
					// matches the combo position only when every table's schema was found.
					DisciplineComboBox.SelectedIndex = data.Tables.FindIndex((table) => table.Schema == activeTable.Schema);
				}
			}
			DisciplineComboBox.SelectionChanged += OnDisciplineChangedEvent;
		}

		/// <summary>
		/// Runs only with an active project. The grid is filled first, then the menus, then the
		/// disciplines, each from the active table's schema.
		/// </summary>
		public void PopulateProjectSpecificData()
		{
			if (ProjectManagement.IsActiveProjectValid())
			{
				PopulateDataGridFromCsv();
				PopulateViewMenu();
				PopulateContextViewMenu();
				PopulateDisciplines();
			}
		}

		/// <summary>
		/// A changed project path makes the ProjectWise check stale and leaves nothing unsaved to
		/// track.
		/// </summary>
		private void ActiveProject_TextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateReadOnlyBindings();
			CsvValueChanged = false;
		}
		
		/// <summary>
		/// Runs the action with the selection handler unhooked, so changing the selection from code
		/// does not re-enter OnDisciplineChangedEvent. Exceptions are logged, and the handler is
		/// always hooked back.
		/// </summary>
		void DisciplineSelectionChangedBypass(Action action)
		{
			DisciplineComboBox.SelectionChanged -= OnDisciplineChangedEvent;
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
			DisciplineComboBox.SelectionChanged += OnDisciplineChangedEvent;
		}
		void OnDisciplineChangedEvent(object sender, SelectionChangedEventArgs e)
		{
			// Ignores changes that add nothing, and ignores changes made while no project is
			// active.
			if (e.AddedItems.Count == 0 || !ProjectManagement.IsActiveProjectValid())
			{
				return;
			}
			if (CsvValueChanged)
			{
				// With unsaved edits, any answer but Yes puts back the previous selection. On Yes,
				// SavePrompt has already saved the grid.
				if (MessageBoxResult.Yes != SavePrompt("The project must be saved before switching disciplines. Would you like to save now?"))
				{
					DisciplineSelectionChangedBypass(() =>
					{
						DisciplineComboBox.SelectedItem = e.RemovedItems[0];
					});
					return;
				}
			}
			var comboBoxObj = (e.AddedItems[0] as DisciplineComboBoxObject);
			TitleBlockProjectData data = ProjectManagement.GetActiveProject().Data;

			int i = data.Tables.FindIndex((table) => table.Schema == comboBoxObj.Schema);
			if (i == -1)
			{
				return;
			}
			// Switches the active table by schema, writes the project, then rebuilds the grid and
			// menus for that table.
			data.ActiveSchema = data.Tables[i].Schema;
			ProjectManagement.WriteActiveProject();
			PopulateProjectSpecificData();
		}

		/// <summary>
		/// Returns -1 when the grid is unbound or has no column with that name.
		/// </summary>
		private int GetColumnIndexFromName(string columnName)
		{
			DataTable dt = GetDataTableFromDataGrid();
			if (dt == null)
			{
				return -1;
			}
			return dt.Columns.IndexOf(columnName);
		}

		enum Section
		{
			Number,
			Description,
			Both
		}

		/// <summary>
		/// Without a selection, the same fixed default string is returned for every part. Otherwise
		/// the text is split on '-': "03-GENERAL NOTES" gives Number "03" and Description "GENERAL
		/// NOTES", while Both returns the whole text.
		/// </summary>
		private string GetSectionComponent(Section scn)
		{
			if (SectionComboBox.SelectedItem == null) return "01-SIGNATURE SHEET";

			string[] Name = SectionComboBox.Text.Split('-');
			string dValue = SectionComboBox.Text;

			switch (scn)
			{
				case Section.Number:
					// Split always returns at least one element, so Number is the text before the
					// first dash, or the whole text if there is no dash.
					if (Name.Length > 0)
					{
						return Name[0];
					}
					else
					{
						return dValue;
					}
				
				case Section.Description:
					// Only the part between the first and second dash is returned, so "03-A-B"
					// gives "A".
					if (Name.Length > 1)
					{
						return Name[1];
					}
					else
					{
						return dValue;
					}
			}

			return dValue;
		}
		private void DeleteSelectedRow()
		{
			try
			{
				// Runs only for a single added cell and asks for confirmation, because the row is
				// also removed from the project table.
				if (LastSelectedCells.Count == 1)
				{
					MessageBoxResult result =
					 MessageBox.Show("Delete will permanently remove the model. There is no undo.", "Delete Model",
						 MessageBoxButton.OKCancel,
						 MessageBoxImage.Warning);
					// check if yes returned
					if (result == MessageBoxResult.Cancel)
					{
						return;
					}
					DataGridCellInfo cell = LastSelectedCells.First();
					DataGridRow row = (DataGridRow)dgvSheet.ItemContainerGenerator
										.ContainerFromItem(cell.Item);

					if (row == null)
					{
						Active.InfoMessage("Unable to retreive row for delete.");
						return;
					}

					DataTable dTable = GetDataTableFromDataGrid();
					if (dTable == null)
					{
						return;
					}

					DataRow dataRow = dTable.Rows[row.GetIndex()];
					int index = dTable.Rows.IndexOf(dataRow);
					// The element id and file read from this row are the key
					// RemoveRowFromProjectTable uses to find the row.
					int idOfElementColumn = GetColumnIndexFromName("ElementId");
					string elemId = dTable.Rows[index][idOfElementColumn].ToString();

					int fileColumnIndex = GetColumnIndexFromName("File");
					string dgnPath = dTable.Rows[index][fileColumnIndex].ToString();

					ProjectManagement.GetActiveProjectTable().RemoveRowFromProjectTable(dgnPath, elemId);

					//remove from the grid
					dataRow.Delete();
					dTable.AcceptChanges();
					dgvSheet.ItemsSource = null;
					dgvSheet.ItemsSource = dTable.DefaultView;
					DisplayGeneralColumnView((string)lblProgress.Content);

					SetModifiedState();
				}
			}
			catch (Exception exx)
			{
				Program.LogEx(exx);
			}

		}

		/// <summary>
		/// Uses the column of the first selected cell and builds one (row, column) pair per grid
		/// item. With no selection, indexing the first selected cell throws and the exception is
		/// logged.
		/// </summary>
		private void SelectAllCellsInColumn()
		{
			try
			{
				DataGridCellInfo cell = dgvSheet.SelectedCells[0];
				string colHeaderName = cell.Column.Header.ToString();
				var columnIndex = GetColumnIndexFromName(colHeaderName);
				dgvSheet.Items.IndexOf(cell.Item);

				Active.InfoMessage("Items in datagrid" + dgvSheet.Items.Count.ToString());
				List<KeyValuePair<int, int>> cellIndx = new List<KeyValuePair<int, int>>();
				for (int rowCount = 0; rowCount < dgvSheet.Items.Count; ++rowCount)
				{
					cellIndx.Add(new KeyValuePair<int, int>(rowCount, columnIndex));
				}

				if (cellIndx.Count > 0)
				{
					SelectCellsByIndexes(dgvSheet, cellIndx);
				}
			}
			catch (Exception exx)
			{
				Program.LogEx(exx);
			}

		}

		/// <summary>
		/// Returns one row index per selected cell, so a row with several selected cells is listed
		/// several times. Each row is laid out and scrolled into view first, because virtualization
		/// can leave its container uncreated.
		/// </summary>
		private List<int> GetSelectedRows(ref DataTable table)
		{
			List<int> foundRows = new List<int>();
			var selectedCells = dgvSheet.SelectedCells;
			if (selectedCells.Count < 1)
			{
				return foundRows;
			}
			foreach (var cell in selectedCells)
			{
				dgvSheet.UpdateLayout();
				//needed in order to force update, otherwise ItemContainerGenerator.ContainerFromItem(cell.Item) could be NULL
				dgvSheet.ScrollIntoView(cell.Item);

				DataGridRow row = (DataGridRow)dgvSheet.ItemContainerGenerator.ContainerFromItem(cell.Item);
				if (row != null)
				{
					foundRows.Add(row.GetIndex());
				}
			}

			return foundRows;
		}

		/// <summary>
		/// Writes the chosen section number and description into the "sectionnumber" and
		/// "sectionname" columns of every selected row. Then it rebinds the grid to the copy,
		/// reapplies the view and marks the project dirty.
		/// </summary>
		private void buttonApply_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				DataTable table = GetDataTableFromDataGrid();
				if (table == null)
				{
					return;
				}
				List<int> foundRows = GetSelectedRows(ref table);
				if (foundRows.Count < 1)
				{
					return;
				}
				string sectionNumber = GetSectionComponent(Section.Number);
				string sectionName = GetSectionComponent(Section.Description);

				int idxSecNum = GetColumnIndexFromName("sectionnumber");
				int idxSecName = GetColumnIndexFromName("sectionname");
				foreach (int row in foundRows)
				{
					table.Rows[row][idxSecNum] = sectionNumber;
					table.Rows[row][idxSecName] = sectionName;
				}

				dgvSheet.ItemsSource = null;
				dgvSheet.ItemsSource = table.DefaultView;
				DisplayGeneralColumnView((string)lblProgress.Content);

				SetModifiedState();
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}
		}

		/// <summary>
		/// Needs at least two selected cells. The first selected cell is the source. Only later
		/// cells in the same column are changed; cells in other columns are skipped.
		/// </summary>
		private void ModifySelectedCells(bool increment)
		{
			try
			{
				if (dgvSheet.SelectedCells.Count < 2)
				{
					return;
				}
				DataTable dataTable = GetDataTableFromDataGrid();
				if (dataTable == null)
				{
					return;
				}

				//grab the recorded first cell
				DataGridCellInfo firstCell = dgvSheet.SelectedCells[0];
				string columnHeader = firstCell.Column.Header.ToString();
				var sourceColumnIdx = GetColumnIndexFromName(columnHeader);
				var sourceRowIdx = dgvSheet.Items.IndexOf(firstCell.Item);
				string sourceValue = dataTable.Rows[sourceRowIdx][sourceColumnIdx].ToString();
				int iSrcValue;
				// Copying accepts any text, but incrementing needs an integer source and does
				// nothing otherwise.
				if (!Int32.TryParse(sourceValue, out iSrcValue))
				{
					if (increment)
					{
						return;
					}
				}

				for (int cellCount = 1; cellCount < dgvSheet.SelectedCells.Count; ++cellCount)
				{
					var cell = dgvSheet.SelectedCells[cellCount];
					if (cell.Column.Header.ToString().Equals(columnHeader))
					{
						var destColumnIdx = GetColumnIndexFromName(columnHeader);
						var destRowIdx = dgvSheet.Items.IndexOf(cell.Item);
						if (increment)
						{
							// Each target gets one more than the cell before it, padded to four
							// digits: from source "0007", the next cells become "0008" and "0009"
							// in selection order.
							iSrcValue += 1;
							sourceValue = iSrcValue.ToString("0000");
						}
						dataTable.Rows[destRowIdx][destColumnIdx] = sourceValue;
					}
				}

				SetModifiedState();

				dgvSheet.ItemsSource = null;
				dgvSheet.ItemsSource = dataTable.DefaultView;
				DisplayGeneralColumnView((string)lblProgress.Content);
			}
			catch (Exception ex)
			{
				Program.LogEx(ex);
			}

		}

		private void dgvSheet_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			//check for control key
			if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				//if the 'v' key was pressed then paste
				if (e.Key == Key.V)
				{
					ModifySelectedCells(false);
				}
				if (e.Key == Key.I)
				{
					//copy the cell info from the first cell
					ModifySelectedCells(true);
				}
				if (e.Key == Key.S)
				{
					this.SaveProject();
				}
				if (e.Key == Key.A)
				{
					//select all cells in current column
					SelectAllCellsInColumn();

				}
				if (e.Key == Key.D)
				{
					DeleteSelectedRow();
				}
			}
		}

		private void buttonCopyDown_Click(object sender, RoutedEventArgs e)
		{
			ModifySelectedCells(false);
		}

		private void buttonIncrement_Click(object sender, RoutedEventArgs e)
		{
			ModifySelectedCells(true);
		}

		private void SelectColumn_Click(object sender, RoutedEventArgs e)
		{
			SelectAllCellsInColumn();
		}

		private void DeleteRow_Click(object sender, RoutedEventArgs e)
		{
			DeleteSelectedRow();
		}

		private void dgvSheet_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// A left double-click puts the current cell into edit mode.
			if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount == 2))
			{
				this.dgvSheet.BeginEdit();
			}
		}

		/// <summary>
		/// Fetches a realized cell. The row comes from GetRow, and the cell is looked up in the
		/// row's cells presenter, with a scroll-into-view and retry if virtualization has not
		/// created it yet. Returns null if the row, presenter or cell cannot be obtained.
		/// </summary>
		public DataGridCell GetCell(int row, int column)
		{
			DataGridCellsPresenter presenter = null;
			DataGridCell cell = null;

			DataGridRow rowContainer = GetRow(row);

			dgvSheet.ScrollIntoView(rowContainer, dgvSheet.Columns[column]);

			if (rowContainer != null)
			{
				presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
				if (presenter == null) { return null; }
				// try to get the cell but it may possibly be virtualized
				cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
				if (cell == null)
				{
					// now try to bring into view and retrieve the cell
					dgvSheet.ScrollIntoView(rowContainer, dgvSheet.Columns[column]);
					cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
				}
				return cell;
			}
			return null;
		}

		/// <summary>
		/// Returns the row container for an item index. If virtualization has not created it, the
		/// grid is laid out and scrolled to the item, then the lookup is tried once more; the
		/// result can still be null.
		/// </summary>
		public DataGridRow GetRow(int index)
		{
			DataGridRow row = (DataGridRow)dgvSheet.ItemContainerGenerator.ContainerFromIndex(index);
			if (row == null)
			{
				// may be virtualized, bring into view and try again
				dgvSheet.UpdateLayout();
				dgvSheet.ScrollIntoView(dgvSheet.Items[index]);
				row = (DataGridRow)dgvSheet.ItemContainerGenerator.ContainerFromIndex(index);
			}
			return row;
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first descendant of type T, or
		/// default when there is none.
		/// </summary>
		public static T GetVisualChild<T>(Visual parent) where T : Visual
		{
			T child = default(T);

			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < numVisuals; i++)
			{
				Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
				child = v as T;
				if (child == null)
				{
					child = GetVisualChild<T>(v);
				}
				if (child != null)
				{
					break;
				}
			}
			return child;
		}

		/// <summary>
		/// Lists the copied table's column names in table order, or an empty list when the grid is
		/// unbound.
		/// </summary>
		List<string> GetColumnNames()
		{
			DataTable dataTable = GetDataTableFromDataGrid();
			return dataTable == null ? new List<string>() : dataTable.Columns.Cast<DataColumn>().Select((dc) => dc.ColumnName).ToList();
		}

		private class CellPosition
		{
			public int Row;
			public int Column;
			public CellPosition(int Row, int Column)
			{
				this.Row = Row;
				this.Column = Column;
			}
		}

		CellPosition GetCellPositionFromIndex(DataTable table, int index)
		{
			// Converts a flat row-major index: with 10 columns, index 23 gives row 2, column 3.
			int row = (int)Math.Floor((float)index / (float)table.Columns.Count);
			int col = index - (row * table.Columns.Count);
			return new CellPosition(row, col);
		}

		/// <summary>
		/// Marks the cells specified by the input collection of indexes as selected.
		/// </summary>
		/// <param name="dataGrid">Target DataGrid instance.</param>
		/// <param name="cellIndexes"></param>
		public void SelectCellsByIndexes(DataGrid dataGrid, IList<KeyValuePair<int, int>> cellIndexes)
		{
			// Cell selection and Extended mode are checked first, then the current selection is
			// cleared. Any row or column index out of range throws, leaving the cells added so far
			// selected. Rows are scrolled into view to realize them, and each selected cell is
			// also focused.
			if (!dataGrid.SelectionUnit.Equals(DataGridSelectionUnit.Cell))
			{
				throw new ArgumentException("The SelectionUnit of the DataGrid must be set to Cell.");
			}
			if (!dataGrid.SelectionMode.Equals(DataGridSelectionMode.Extended))
			{
				throw new ArgumentException("The SelectionMode of the DataGrid must be set to Extended.");
			}

			dataGrid.SelectedCells.Clear();

			foreach (var cellInfo in cellIndexes)
			{
				int rowIndex = cellInfo.Key;
				int columnIndex = cellInfo.Value;

				if (rowIndex < 0 || rowIndex > (dataGrid.Items.Count - 1))
				{
					throw new ArgumentException(string.Format("{0} is an invalid row index.", rowIndex));
				}

				if (columnIndex < 0 || columnIndex > (dataGrid.Columns.Count - 1))
				{
					throw new ArgumentException(string.Format("{0} is an invalid column index.", columnIndex));
				}

				// Test Virtualization
				var o = dataGrid.Items[rowIndex];
				DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
				if (row == null)
				{
					// Testing Virtualization
					dataGrid.ScrollIntoView(o);
					row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
				}

				if (row != null)
				{
					DataGridCell cell = GetCell(rowIndex, columnIndex);
					if (cell != null)
					{
						DataGridCellInfo dataGridCellInfo = new DataGridCellInfo(cell);
						dataGrid.SelectedCells.Add(dataGridCellInfo);
						cell.Focus();
					}
				}
			}
		}

		public DataTable GetDataTableFromDataGrid()
		{
			// ToTable copies the view in its current sort order on every call, so changes to the
			// result reach the grid only when it is bound as the new ItemsSource.
			return (dgvSheet.ItemsSource == null) ? null : ((DataView)dgvSheet.ItemsSource).ToTable();
		}

		private void EditProject_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With no active project, the source is chosen by whether ProjectWise is
				// initialized, with no dialog, and the project is opened and loaded before
				// editing.
				if (!ProjectManagement.IsActiveProjectValid())
				{
					ProjectMode.Type mode = ProjectMode.Type.FileSystem;

					if (ProjectWiseManagement.IsPwInitialized())
					{
						mode = ProjectMode.Type.ProjectWise;
					}

					if (mode == ProjectMode.Type.FileSystem)
					{
						if (!OpenProject_Windows())
						{
							return;
						}
					}
					else if (mode == ProjectMode.Type.ProjectWise)
					{
						if (!OpenProject_ProjectWise())
						{
							return;
						}
					}
					else
					{
						return;
					}

					PopulateProjectSpecificData();
				}
				else if (CsvValueChanged)
				{
					// An already active project with unsaved grid edits must be saved first.
					MessageBox.Show("Please save the project before editing.", "", MessageBoxButton.OK);
					return;
				}

				// The editor dialog is modal, so the grid is rebuilt only after it closes.
				ShojiScreenMessage = IsWaitingForBuilderMessage;
				IsShojiScreenUp = true;
				OpenProjectDrawingsAsEditor();
				PopulateProjectSpecificData();
				IsShojiScreenUp = false;
			}
			catch (Exception ex)
			{
				Program.microstation.MessageCenter.AddMessage("Exception thrown in EditProject_Click: " + ex.Message, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				IsShojiScreenUp = false;
			}
		}

		bool NewProject_Windows()
		{
			try
			{
				// The dialog's action only records the chosen path in the settings. The project is
				// then loaded from that path, and a load failure is thrown, reported and returned
				// as false.
				if (OnTbprojSaveFile((sfd, fs) =>
				{
					TitleBlock.Properties.Settings.Default.ProjectFileSpec = sfd.FileName;
				}))
				{
					if (!ProjectManagement.TryLoadActiveProjectFromFileSpec())
					{
						throw new Exception("Failed to load project from file spec.");
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in NewProject_Windows: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
				return false;
			}
			return false;
		}


		/// <summary>
		/// Creates a ProjectWise document seeded from the project template next to the executable
		/// and returns true only once it loads as the active project. The ids are filled in by the
		/// dialog, and every failure path reports to the message center.
		/// </summary>
		bool NewProject_ProjectWise()
		{
			try
			{
				string projectTemplatePath = Path.Combine(ApplicationFolders.AppExecutable, "project.tbproj");

				// Get the path and document ID of the database
				var projectId = -1;
				var documentId = -1;
				// Create reference to a mutable string, initialized to the template name
				StringBuilder modifiedURI = new StringBuilder();
				modifiedURI.Append(projectTemplatePath);

				// Abort and Cancel are reported as failures; any other result except Success
				// returns false without a message.
				PwBridge.DialogReturnCode result = PwBridge.CreateDocumentWithDialogV2(ref modifiedURI, ref projectId, ref documentId);
				// Handle failure
				if (result == PwBridge.DialogReturnCode.Abort || result == PwBridge.DialogReturnCode.Cancel)
				{
					Program.microstation.MessageCenter.AddMessage("Failed to create a new project (CreateDocumentWithDialog).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
					return false;
				}
				if (result != PwBridge.DialogReturnCode.Success)
				{
					return false;
				}
				// Check to see if we can really extract the file from the aadocItem
				IntPtr aadocItem;

				#region Aditional Repository related logic
				string uri;
				// Reads the document's URI into uri, and on failure reports it and frees the item,
				// so callers just return false.
				bool TryGetUri()
				{
					if (!PwBridge.GetURIFromDocument(aadocItem, out uri))
					{
						Program.microstation.MessageCenter.AddMessage("Failed to create a new project (GetURIFromDocument).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
						PwBridge.FreeAADOC_Item(aadocItem);
						return false;
					}
					return true;
				}
				aadocItem = new IntPtr();
				PwBridge.AllocateAADOC_Item(documentId, projectId, ref aadocItem);
				if (!TryGetUri())
				{
					return false;
				}
				// A document whose name lacks the .tbproj extension is renamed to its file name
				// plus the extension. The URI is then read again, and the rename is accepted only
				// if the new URI ends with .tbproj.
				if (!uri.EndsWith(".tbproj"))
				{
					if (!PwBridge.ModifyDocument(projectId, documentId, null,
						Path.GetFileName(uri).Replace("&space;", " ") + ".tbproj", null))
					{
						Program.microstation.MessageCenter.AddMessage("Failed to create a new project (ModifyDocument).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
						PwBridge.FreeAADOC_Item(aadocItem);
						return false;
					}
					if (!TryGetUri())
					{
						return false;
					}
					if (!uri.EndsWith(".tbproj"))
					{
						Program.microstation.MessageCenter.AddMessage("Failed to create a new project (Modify ineffective).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
						PwBridge.FreeAADOC_Item(aadocItem);
						return false;
					}
				}
				#endregion
				PwBridge.FreeAADOC_Item(aadocItem);

				if (string.IsNullOrWhiteSpace(uri))
				{
					Program.microstation.MessageCenter.AddMessage("Failed to create a new project (null/empty uri).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
					return false;
				}

				// URIs from ProjectWise carry "&space;" where the path has spaces, so it is
				// replaced before the path is stored in the settings.
				uri = uri.Replace("&space;", " ");
				TitleBlock.Properties.Settings.Default.ProjectFileSpec = uri;

				if (!ProjectManagement.TryLoadActiveProjectFromFileSpec())
				{
					Program.microstation.MessageCenter.AddMessage("Failed to create a new project (TryLoadProjectFromFileSpec).", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, false);
					return false;
				}
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in NewProject_ProjectWise: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
				return false;
			}
			return true;
		}

		private void NewProject_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CsvValueChanged)
				{
					if (MessageBoxResult.Cancel == SavePrompt("The current project has unsaved changes. Would you like to save before creating another project?"))
					{
						return;
					}
				}

				ProjectMode.Type mode = ProjectMode.Type.FileSystem;

				// The source dialog is shown only when ProjectWise support started; otherwise the
				// project is created on the file system.
				if (IsProjectWiseInitialized)
				{
					mode = SelectModeDialog.Show("New Project", "Select a source for the new project.");
				}

				if (mode == ProjectMode.Type.FileSystem)
				{
					if (!NewProject_Windows())
					{
						return;
					}
				}
				else if (mode == ProjectMode.Type.ProjectWise)
				{
					if (!NewProject_ProjectWise())
					{
						return;
					}
				}
				else
				{
					return;
				}

				UpdateReadOnlyBindings();

				this.ModifiedCellProperties.Clear();

				// The grid is cleared before the modal ProjectDrawings editor runs, then rebuilt
				// from the new project after it closes.
				ShojiScreenMessage = IsWaitingForBuilderMessage;
				IsShojiScreenUp = true;
				dgvSheet.ItemsSource = null;
				ProjectDrawings prd = new ProjectDrawings();
				prd.ShowDialog();
				PopulateProjectSpecificData();
				IsShojiScreenUp = false;
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in NewProject_Click: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
			}
		}

		private bool OpenProject_Windows()
		{
			try
			{
				return OpenProjectFromWindows();
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in OpenProject_Windows: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
				return false;
			}
		}

		/// <summary>
		/// Repeats the document dialog until the chosen document loads as a valid project or the
		/// user cancels. Each failed choice is reported, with its reason, before the dialog opens
		/// again.
		/// </summary>
		private bool OpenProject_ProjectWise()
		{
			try
			{
				int documentId = 0;
				int projectId = 0;

				bool failedToLoad = true;
				while (failedToLoad)
				{
					failedToLoad = false;

					if (!PwBridge.SelectDocumentWithDialog(default, ref documentId, ref projectId))
					{
						return false;
					}
					else
					{
						IntPtr aadocItem;
						aadocItem = new IntPtr();
						PwBridge.AllocateAADOC_Item(documentId, projectId, ref aadocItem);
						string uri;
						PwBridge.GetURIFromDocument(aadocItem, out uri);
						PwBridge.FreeAADOC_Item(aadocItem);
						uri = uri.Replace("&space;", " ");
						TitleBlockProjectFile projectFile = new TitleBlockProjectFile(uri);
						if (!projectFile.IsValid)
						{
							failedToLoad = true;

							string message = "Failed to load the selected document. Please select a project file and try again." +
								 "\n\nReason: " + projectFile.LastExceptionMessage;
							Program.microstation.MessageCenter.AddMessage(message, message, MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
						}
						else
						{
							ProjectManagement.SetActiveProject(projectFile);
						}
					}
				}
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in OpenProject_ProjectWise: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
				return false;
			}
			return true;
		}

		private void OpenProject_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CsvValueChanged)
				{
					if (MessageBoxResult.Cancel == SavePrompt("The current project has unsaved changes. Would you like to save before opening another project?"))
					{
						return;
					}
				}

				// Unlike creating a project, opening always asks for the source, whether or not
				// ProjectWise support started.
				ProjectMode.Type mode = SelectModeDialog.Show("Open Project", "Select a source to open from.");

				if (mode == ProjectMode.Type.FileSystem)
				{
					if (!OpenProject_Windows())
					{
						return;
					}
				}
				else if (mode == ProjectMode.Type.ProjectWise)
				{
					if (!OpenProject_ProjectWise())
					{
						return;
					}
				}
				else
				{
					return;
				}

				UpdateReadOnlyBindings();

				this.ModifiedCellProperties.Clear();

				ShojiScreenMessage = IsWaitingForBuilderMessage;
				IsShojiScreenUp = true;
				PopulateProjectSpecificData();
				IsShojiScreenUp = false;
			}
			catch (Exception ex)
			{
				string errorMsg = "Exception thrown in OpenProject_Click: " + ex.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(ex);
			}
		}

		private void CheckInAndCloseProjectMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (ProjectManagement.IsActiveProjectValid())
			{
				if (CsvValueChanged)
				{
					if (MessageBoxResult.Cancel == SavePrompt("The current project has unsaved changes. Would you like to save before checking-in?"))
					{
						return;
					}
				}

				// The true argument is passed to ProjectManagement, and any failure is reported
				// with its last exception message.
				if (!ProjectManagement.TryCloseActiveProject(true))
				{
					string title = "Failed to check in the project's documents. See error description.";
					string message = ProjectManagement.LastExceptionMessage;
					Program.microstation.MessageCenter.AddMessage(title, message, MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				}
			}
			// The grid is cleared in every case, including when nothing was active or the check-in
			// failed.
			dgvSheet.ItemsSource = null;
		}

		private void UpdateServerCopyMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Only ProjectWise projects have a server copy, so others return at once without a
			// message.
			if (!IsProjectWiseProject)
			{
				return;
			}
			if (CsvValueChanged)
			{
				if (MessageBoxResult.Cancel == SavePrompt("The current project has unsaved changes. Would you like to save before updating the server copy?"))
				{
					return;
				}
			}

			bool bSuccess;
			// Project and document ids are recovered from the project's source URI.
			bSuccess = ProjectCommon.TryGetDocumentIdsFromUri(ProjectManagement.GetActiveProject().SourcePath, out int projectId, out int documentId);
			// The refresh is attempted only when both ids were recovered; either failure gives the
			// same message.
			if (bSuccess)
			{
				bSuccess = PwBridge.RefreshDocumentServerCopy(projectId, documentId);
			}
			if (!bSuccess)
			{
				Program.microstation.MessageCenter.AddMessage("Failed to update the server copy.", "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
			}
		}

		/// <summary>
		/// Pushes a copy of the grid into the active table, clears PendingChanges and writes the
		/// project. Without an active table nothing is written, but the dirty flag is still
		/// cleared.
		/// </summary>
		void SaveProject()
		{
			try
			{
				if (ProjectManagement.IsActiveProjectValid())
				{
					TitleBlockProjectData data = ProjectManagement.GetActiveProject().Data;
					ProjectTable table = data.GetActiveTable();
					DataTable dataTable = GetDataTableFromDataGrid();
					if (table != null)
					{
						table.UpdateFromDataTable(dataTable);
						data.PendingChanges = false;
						ProjectManagement.WriteActiveProject();
					}
					CsvValueChanged = false;

				}

			}
			catch (Exception saveException)
			{
				string errorMsg = "Exception thrown in SaveProject: " + saveException.Message;
				Program.microstation.MessageCenter.AddMessage(errorMsg, "", MsdMessageCenterPriority.msdMessageCenterPriorityError, true);
				Program.LogEx(saveException);
			}
		}

		private void SaveProject_Click(object sender, RoutedEventArgs e)
		{
			SaveProject();
		}
		/// <summary>
		/// Makes every row visible, then filters by comma-separated terms matched case-sensitively
		/// as substrings of any column. A "!" anywhere turns on exclude mode and is removed from
		/// the terms: "!A1,B2" hides rows containing A1 or B2. An empty term, as in "A1,", matches
		/// every row.
		/// </summary>
		public void FilterDataGridBySearchString(string txt)
		{
			if (string.IsNullOrWhiteSpace(txt))
			{
				throw new ArgumentException("string argument, txt, was null or empty.");
			}
			DataTable dataTable = GetDataTableFromDataGrid();
			if (dataTable == null)
			{
				return;
			}
			List<string> columnNames = GetColumnNames();
			for (int rowCount = 0; rowCount < dgvSheet.Items.Count; ++rowCount)
			{
				DataGridRow row = GetRow(rowCount);
				if (row != null)
				{
					row.Visibility = Visibility.Visible;
				}
			}
			bool excludeItem = txt.Contains("!");
			string[] stringFilters = txt.Replace("!", "").Split(',');
			foreach (DataRow dataRow in dataTable.Rows)
			{
				bool foundText = false;
				// Rows are matched to grid rows by their position in the copied table, which
				// ToTable builds in the grid's display order.
				int rowIndex = dataTable.Rows.IndexOf(dataRow);
				DataGridRow datagridrow = GetRow(rowIndex);
				if (datagridrow != null)
				{
					for (int colCount = 0; colCount < columnNames.Count; ++colCount)
					{
						foreach (string st in stringFilters)
						{
							foundText = dataRow[colCount].ToString().Contains(st);
							if (foundText)
							{
								break;
							}
						}
						if (foundText)
						{
							break;
						}
					}
					SetRowVisibiity(datagridrow, foundText, excludeItem);
				}
			}
		}

		/// <summary>
		/// A row is visible exactly when a match and exclude mode differ: shown on a match without
		/// "!", or on no match with "!".
		/// </summary>
		private void SetRowVisibiity(DataGridRow datagridrow, bool foundText, bool excludeItem)
		{
			if (foundText && excludeItem)
			{
				datagridrow.Visibility = Visibility.Collapsed;
			}
			else if (!foundText && excludeItem)
			{
				datagridrow.Visibility = Visibility.Visible;
			}
			else if (!foundText && !excludeItem)
			{
				datagridrow.Visibility = Visibility.Collapsed;
			}
			else if (foundText && !excludeItem)
			{
				datagridrow.Visibility = Visibility.Visible;
			}
			else
			{
				datagridrow.Visibility = Visibility.Collapsed;
			}
		}

		#region Cell Modification
		/// <summary>
		/// Finds the ModifiedCellProperties entry whose flat index maps to the given row and
		/// column, using the table's column count. It returns true only if that cell can also be
		/// realized in the grid. The position from the matching lambda call is kept for the GetCell
		/// lookup.
		/// </summary>
		bool SynchProjectCSVRow_TryGetCellIfHighlighted(DataTable table, int row, int column, out DataGridCell hilightedCell, out int indexOfCellIndex)
		{
			hilightedCell = null;
			CellPosition hilightedCellPos = null;
			indexOfCellIndex = ModifiedCellProperties.FindIndex((mcp) =>
			{
				hilightedCellPos = GetCellPositionFromIndex(table, mcp.CellIndex);
				return hilightedCellPos.Row == row && hilightedCellPos.Column == column;
			});
			if (indexOfCellIndex != -1)
			{
				hilightedCell = GetCell(hilightedCellPos.Row, hilightedCellPos.Column);
				if (hilightedCell == null)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Null cells and read-only cells are left unpainted.
		/// </summary>
		void HilightCell(DataGridCell dgCell, Brush brush)
		{
			if (dgCell != null && !dgCell.IsReadOnly)
			{
				dgCell.Background = brush;
			}
		}
		void LogAndHilightCell(DataGridCell dgCell, string msg)
		{
			Program.Log(msg);
			HilightCell(dgCell, System.Windows.Media.Brushes.Red);
		}
		void LogExAndHilightCell(DataGridCell dgCell, Exception e)
		{
			Program.LogEx(e);
			HilightCell(dgCell, System.Windows.Media.Brushes.Red);
		}

		/// <summary>
		/// Pushes one grid row into its DGN model. Columns 0 and 1 name the file and model. The
		/// last five columns hold the element id, sheet description, logical name, sheet name and
		/// sheet number. With 9 columns, these are indices 4 to 8, and the property loop covers
		/// indices 2 to 6.
		/// </summary>
		private void SynchProjectCSVRow(DataTable table, int rowIndex, List<string> columnNames, IECClass[] classes)
		{
			try
			{
				DataRow Row = table.Rows[rowIndex];
				if (Row == null)
				{
					return;
				}

				string[] strRow = Row.ItemArray.Select(x => x.ToString()).ToArray();
				string docFile = strRow[0];
				string modelName = strRow[1];

				string elementId = strRow[strRow.Count() - 5];

				TitleBlock.Project.ProjectDgn projectFile = new TitleBlock.Project.ProjectDgn(docFile);
				if (!projectFile.IsValid)
				{
					return;
				}

				bool isActiveDgn = true;
				DgnFile dgnFile = Program.ActiveDgnFile;
				if (!projectFile.LocalPath.ToLower().Equals(Program.microstation.ActiveDesignFile.FullName.ToLower()))
				{
					isActiveDgn = false;
					// A DGN that is not the active file is opened separately and released, then
					// checked in, after the changes are saved.
					dgnFile = ECDataUtilities.OpenDgnFile(projectFile.LocalPath, DgnFileOpenMode.PreferablyReadWrite);
				}

				StatusInt retVal = StatusInt.Success;
				Bentley.DgnPlatformNET.ModelId modelId = dgnFile.FindModelIdByName(strRow[1]);
				DgnModel model = dgnFile.LoadRootModelById(out retVal, modelId);
				if (retVal != StatusInt.Success)
				{
					Active.InfoMessage("model " + modelName + " is missing. Consider extracting project DGNs to get updated model list.");
					return;
				}

				string SheetDescription = strRow[strRow.Count() - 4];
				string lLabel = strRow[strRow.Count() - 3];
				ModelInfo modelInfo = model.GetModelInfo();
				if (modelInfo != null)
				{
					modelInfo.Description = SheetDescription;
					modelInfo.DefaultRefLogical = lLabel;

					string setName = strRow[strRow.Count() - 2];
					string setNum = strRow[strRow.Count() - 1];
					SheetDefinition sheetDefinition = modelInfo.GetSheetDefinition();
					if (sheetDefinition != null)
					{
						sheetDefinition.SheetName = setName;
						// A sheet number that is not an unsigned integer throws here, and the
						// outer catch logs it, which skips the rest of the row.
						sheetDefinition.SheetNumber = Convert.ToUInt32(setNum);
					}
					else
					{
						Program.microstation.MessageCenter.AddMessage("Failed to get sheet definition.", "TitleBlock is unable to get the the sheet definition for model " + strRow[1] + " of " + projectFile.SourcePath + ".", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
					}
					if (model.SetModelInfo(modelInfo) != Bentley.DgnPlatformNET.DgnModelStatus.Success)
					{
						Program.microstation.MessageCenter.AddMessage("Failed to synch model information.", "TitleBlock was unable to synch the the model information for model " + strRow[1] + " of " + projectFile.SourcePath + ".", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
					}
				}
				else
				{
					Program.microstation.MessageCenter.AddMessage("Failed to get model information.", "TitleBlock was unable to get the model information for model " + strRow[1] + " of " + projectFile.SourcePath + ".", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
				}

				IEnumerable<IDgnECInstance> instances =
					ECDataUtilities.GetInstances(classes, model);
				if (instances == null)
				{
					string message1a = "Unable to get the custom properties of a model.";
					string message1b = "TitleBlock was unable to get the custom properties for model " + strRow[1] + " of " + projectFile.SourcePath + ".\n\nThe model will not be synched.";
					Program.microstation.MessageCenter.AddMessage(message1a, message1b, MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
					return;
				}
				foreach (IDgnECInstance dgnECInstance in instances)
				{
					// The element id from the row must equal the instance's id text.
					if (dgnECInstance.Element.ElementId.ToString().Equals(elementId))
					{
						for (int i = 2; i < (columnNames.Count() - 2); ++i)
						{
							DataGridCell cell = null;

							string valueName = columnNames[i];
							// Column names are encoded into valid EC property names before the
							// lookup.
							ECNameValidation.EncodeToValidName(ref valueName, true);
							IECPropertyValue propertyValue = dgnECInstance.GetPropertyValue(valueName);

							if (propertyValue != null)
							{
								string value = strRow[i];
								try
								{
									propertyValue.StringValue = value;
									dgnECInstance.WriteChanges();
								}
								catch (Bentley.ECObjects.ECObjectsException.CantConvert conExc)
								{
									LogAndHilightCell(cell, "CantConvert: " + conExc.Message);
								}
								catch (Bentley.ECObjects.ECObjectsException.NullValue nullExc)
								{
									LogAndHilightCell(cell, "NullValue: " + nullExc);
								}
								catch (Bentley.ECObjects.ECObjectsException.ReadOnly exc)
								{
									LogAndHilightCell(cell, "ReadOnly: " + exc);
								}
								catch (Bentley.ECObjects.ECObjectsException.Validation exc)
								{
									LogAndHilightCell(cell, "Validation: " + exc);
								}
								catch (Exception exc)
								{
									LogExAndHilightCell(cell, exc);
								}
							}

						}
					}
				}

				// Clears the abandon flag and then processes the changes, so the edits made above
				// are saved rather than discarded.
				dgnFile.ClearAbandonChangesFlag();
				dgnFile.ProcessChanges(DgnSaveReason.None);
				if (false == isActiveDgn)
				{
					dgnFile.Release();
					projectFile.TryCheckIn();
				}
			}
			catch (Exception e)
			{
				Program.LogEx(e);
			}
		}
		#endregion

		/// <summary>
		/// Requires a saved project and refreshes the ProjectWise server copy first. It then syncs
		/// every row of a copy taken now, from a background thread. The thread only orders the
		/// work: each progress update and each row's DGN work run on the UI thread through
		/// BeginInvokeAndWait.
		/// </summary>
		private void ButtonUpdateAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CsvValueChanged)
				{
					MessageBox.Show("Please save the project before synching.", "", MessageBoxButton.OK);
					return;
				}

				IECClass[] classes = ECDataUtilities.GetSearchClasses(ProjectManagement.GetActiveProjectTable().Schema, null);
				DataTable dt = GetDataTableFromDataGrid();
				if (dt == null)
				{
					return;
				}
				List<string> columnNames = GetColumnNames();

				UpdateServerCopyMenuItem_Click(sender, e);

				ShojiScreenMessage = "Synching...";
				IsShojiScreenUp = true;
				new Thread(() =>
				{
					try
					{
						int dtRowCount = 0;

						BeginInvokeAndWait(() =>
						{
							dtRowCount = dt.Rows.Count;
						});
						for (int rowCount = 0; rowCount < dtRowCount; ++rowCount)
						{
							int localrowCount = rowCount;
							BeginInvokeAndWait(() =>
							{
								ShojiScreenMessage = "Synching row " + (localrowCount + 1).ToString() + " of " + dt.Rows.Count.ToString();
							});
							// A short pause between the progress update and the row's sync; the
							// thread does no DGN work itself.
							Thread.Sleep(5);
							BeginInvokeAndWait(() =>
							{
								SynchProjectCSVRow(dt, localrowCount, columnNames, classes);
							});
						}
					}
					catch (Exception ex)
					{
						BeginInvokeAndWait(() =>
						{
							Program.LogEx(ex);
						});
					}

					// Runs after all rows or after a logged failure, writing the project and
					// lowering the overlay in both cases.
					BeginInvokeAndWait(() =>
					{
						if (ProjectManagement.GetActiveProject().Data.GetActiveTable() != null)
						{
							ProjectManagement.WriteActiveProject();
						}
						IsShojiScreenUp = false;
						Active.InfoMessage("SYNCHED ALL DATA");
					});
				}).Start();
			}
			catch (Exception exx)
			{
				Program.LogEx(exx);
			}
		}

		/// <summary>
		/// Same flow as syncing all rows, but driven by the selected cells: a row with several
		/// selected cells is synced once per cell. The progress count is also the number of cells.
		/// </summary>
		private void ButtonUpdateSelected_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CsvValueChanged)
				{
					MessageBox.Show("Please save the project before synching.", "", MessageBoxButton.OK);
					return;
				}

				IECClass[] classes = ECDataUtilities.GetSearchClasses(ProjectManagement.GetActiveProjectTable().Schema, null);
				DataTable dt = GetDataTableFromDataGrid();
				if (dt == null)
				{
					return;
				}
				List<string> columnNames = GetColumnNames();

				UpdateServerCopyMenuItem_Click(sender, e);

				ShojiScreenMessage = "Synching...";
				IsShojiScreenUp = true;
				new Thread(() =>
				{
					try
					{
						int cellCount = 0;

						BeginInvokeAndWait(() =>
						{
							cellCount = dgvSheet.SelectedCells.Count;
						});
						for (int index = 0; index < cellCount; ++index)
						{
							int localIndex = index;
							BeginInvokeAndWait(() =>
							{
								ShojiScreenMessage = "Synching row " + (localIndex + 1).ToString() + " of " + cellCount.ToString();
							});
							Thread.Sleep(5);
							BeginInvokeAndWait(() =>
							{
								DataGridCellInfo cellInfo = dgvSheet.SelectedCells[localIndex];
								DataRowView rowView = (DataRowView)cellInfo.Item;
								if (rowView != null)
								{
									// dt holds the view's rows in the grid's sort order.
									int rowIndex = dgvSheet.Items.IndexOf(rowView);
									// The item's index in the grid also indexes the copied table,
									// which keeps the grid's order.
									SynchProjectCSVRow(dt, rowIndex, columnNames, classes);
								}
							});
						}
					}
					catch (Exception ex)
					{
						BeginInvokeAndWait(() =>
						{
							Program.LogEx(ex);
						});
					}

					BeginInvokeAndWait(() =>
					{
						if (ProjectManagement.GetActiveProject().Data.GetActiveTable() != null)
						{
							ProjectManagement.WriteActiveProject();
						}
						IsShojiScreenUp = false;
						Active.InfoMessage("SYNCHED SELECTED DATA");
					});
				}).Start();


			}
			catch (Exception exx)
			{
				Program.LogEx(exx);
			}
		}

		/// <summary>
		/// The menu command runs the same sync as the Update All button.
		/// </summary>
		private void UpdateAllData_Click(object sender, RoutedEventArgs e)
		{
			ButtonUpdateAll_Click(sender, e);
		}

		/// <summary>
		/// The menu command runs the same sync as the Update Selected button.
		/// </summary>
		private void UpdateSelected_Click(object sender, RoutedEventArgs e)
		{
			ButtonUpdateSelected_Click(sender, e);
		}
	}

}
