/*
 * Tests that drive the static ProjectManagement through a project in the temp folder whose backup
 * sits beside it under the same path plus ".tbkp". They expect WriteActiveProject() to write both
 * the project and the backup, and WriteActiveProject(false) to write only the project. That split
 * is what lets the backup hold cell edits that the project lacks, and recovery copies them back.
 * Each test ends by closing the active project, so the next one starts with none.
 */
using System.IO;
using TitleBlock.Project;
using TitleBlock.Properties;
using Xunit;
using static TitleBlock.Tests.ProjectFileTests;

namespace TitleBlock.Tests
{
    /// <summary>New, open, save, backup, recovery and close, as the main window calls them.</summary>
    public class ProjectManagementTests
    {
        [Fact]
        public void NewOpenSaveAndCloseAProjectOnDisk()
        {
            var path = TempPath(".tbproj");
            Settings.Default.ProjectFileSpec = path;
            // Before the file exists, loading from the spec fails.
            Assert.False(ProjectManagement.TryLoadActiveProjectFromFileSpec());

            // CreateDocumentIfDoesNotExist makes the missing file on this first open, and its
            // backup is valid right after.
            ProjectManagement.SetActiveProject(path, new ProjectFileParameters { CreateDocumentIfDoesNotExist = true });
            Assert.True(ProjectManagement.IsActiveProjectValid());
            Assert.True(ProjectManagement.IsActiveProjectBackupValid());
            Assert.Equal(path + ".tbkp", ProjectManagement.GetActiveProjectBackup().LocalPath);

            var data = ProjectManagement.GetActiveProjectData();
            data.Tables.Add(Table("a.dgn"));
            data.ActiveSchema = "RoadwayTitleBlock";
            // The default write saves both files, so both read back the schema.
            ProjectManagement.WriteActiveProject();
            Assert.Equal("RoadwayTitleBlock", TitleBlockProjectData.ReadFromFile(path).ActiveSchema);
            Assert.Equal("RoadwayTitleBlock", TitleBlockProjectData.ReadFromFile(path + ".tbkp").ActiveSchema);

            data.TitleBlockVersion = "2";
            ProjectManagement.WriteActiveProject(false);
            Assert.Equal("2", TitleBlockProjectData.ReadFromFile(path).TitleBlockVersion);
            // This write skipped the backup, so the backup keeps the version it had before "2" was
            // set.
            Assert.Equal("N/A", TitleBlockProjectData.ReadFromFile(path + ".tbkp").TitleBlockVersion);

            // Reloading rereads the saved file, so the table written above is present again.
            Assert.True(ProjectManagement.TryLoadActiveProjectFromFileSpec());
            Assert.Equal("a.dgn", ProjectManagement.GetActiveProjectTable().Fields[0].Values[0]);

            // Closing leaves no valid active project and clears the file spec to an empty string.
            Assert.True(ProjectManagement.TryCloseActiveProject(true));
            Assert.False(ProjectManagement.IsActiveProjectValid());
            Assert.Equal("", Settings.Default.ProjectFileSpec);
        }

        [Fact]
        public void PendingChangesAreRecoveredFromTheBackup()
        {
            var path = TempPath(".tbproj");
            ProjectManagement.SetActiveProject(path, new ProjectFileParameters { CreateDocumentIfDoesNotExist = true });
            ProjectManagement.GetActiveProjectData().Tables.Add(Table("a.dgn"));
            ProjectManagement.WriteActiveProject();

            // A cell edit, as WriteModifiedCellToBackupFiles writes it, then an unexpected close.
            var backup = new TitleBlockProjectFile(path + ".tbkp", new ProjectFileParameters { FileTypeExtensionRequired = false });
            // Field 1 is ElementId and row 0 is a.dgn's row, so this edits that one cell in the
            // backup only.
            backup.Data.Tables[0].Fields[1].Values[0] = "edited";
            backup.Write();
            // PendingChanges reaches the main file alone, which leaves the main file with the old
            // cell and the backup with the edit.
            ProjectManagement.GetActiveProjectData().PendingChanges = true;
            ProjectManagement.WriteActiveProject(false);

            // The next start reopens the project and offers recovery: MainUC.BackupRecoveryPrompt.
            Assert.True(ProjectManagement.TryLoadActiveProjectFromFileSpec());
            Assert.True(ProjectManagement.GetActiveProject().Data.PendingChanges);
            Assert.Equal("edited", ProjectManagement.GetActiveProjectBackupData().Tables[0].Fields[1].Values[0]);
            // Recovery writes the backup's data over the project file, and the reload that follows
            // makes the active project hold it.
            TitleBlockProjectData.WriteToFile(ProjectManagement.GetActiveProject().LocalPath, ProjectManagement.GetActiveProjectBackup().Data);
            Assert.True(ProjectManagement.TryLoadActiveProjectFromFileSpec());
            // With the flag cleared, the full write saves the edit to both files.
            ProjectManagement.GetActiveProject().Data.PendingChanges = false;
            ProjectManagement.WriteActiveProject();

            var saved = TitleBlockProjectData.ReadFromFile(path);
            Assert.False(saved.PendingChanges);
            Assert.Equal("edited", saved.Tables[0].Fields[1].Values[0]);
            ProjectManagement.TryCloseActiveProject(false);
        }
    }
}
