/*
 * xUnit tests of how a project file and a drawing on disk are judged valid, plus two helpers that
 * the other test classes import statically. The tests set Settings.Default.ProjectFileSpec and go
 * through the static ProjectManagement, so they share state, and the assembly attribute runs all
 * tests one at a time. TempPath gives a path that does not exist yet, and Table builds a minimal
 * project table for the data the tests write.
 */
using System.IO;
using TitleBlock.Project;
using TitleBlock.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TitleBlock.Tests
{
    public class ProjectFileTests
    {
        /// <summary>
        /// Only builds the path; no file is created, so the result can also serve as a missing
        /// file.
        /// </summary>
        internal static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        /// <summary>
        /// Builds a RoadwayTitleBlock table whose File column lists the given paths and whose
        /// ElementId column numbers them from 1: Table("a", "b") gives the rows (a, 1) and (b, 2).
        /// </summary>
        internal static ProjectTable Table(params string[] files)
        {
            var table = new ProjectTable { Schema = "RoadwayTitleBlock" };
            table.Fields.Add(new ProjectTableField { Name = "File" });
            table.Fields.Add(new ProjectTableField { Name = "ElementId" });
            for (int i = 0; i < files.Length; i++)
            {
                table.Fields[0].Values.Add(files[i]);
                table.Fields[1].Values.Add((i + 1).ToString());
            }
            return table;
        }

        [Fact]
        public void InvalidProjectFilesAreRefusedWithTheReason()
        {
            var path = TempPath(".tbproj");
            // Text that is not JSON makes loading from the file spec fail, and the test expects
            // the reason to contain "Invalid".
            File.WriteAllText(path, "{ not json");
            Settings.Default.ProjectFileSpec = path;
            Assert.False(ProjectManagement.TryLoadActiveProjectFromFileSpec());
            Assert.Contains("Invalid", ProjectManagement.LastExceptionMessage);

            var data = new TitleBlockProjectData();
            data.Tables.Add(Table("pw://server:datasource/Documents/A/a.dgn"));
            TitleBlockProjectData.WriteToFile(path, data);
            var project = new TitleBlockProjectFile(path);
            Assert.False(project.IsValid);
            Assert.Contains("Mode mixing", project.LastExceptionMessage);
        }

        [Fact]
        public void ModeFollowsThePwPrefix()
        {
            Assert.Equal(ProjectMode.Type.ProjectWise, ProjectMode.GetFromPath("pw://server:datasource/Documents/A/p.tbproj"));
            Assert.Equal(ProjectMode.Type.FileSystem, ProjectMode.GetFromPath("/tmp/p.tbproj"));
        }

        [Fact]
        public void ADrawingOnDiskMustExistAndBeADgn()
        {
            var missing = new ProjectDgn(TempPath(".dgn"));
            Assert.False(missing.IsValid);
            Assert.Equal("DGN file doesn't exist.", missing.LastExceptionMessage);

            // An existing file with another extension fails with a different message than a
            // missing .dgn.
            var text = TempPath(".txt");
            File.WriteAllText(text, "");
            var notDgn = new ProjectDgn(text);
            Assert.False(notDgn.IsValid);
            Assert.Equal("Path is not a DGN file.", notDgn.LastExceptionMessage);
        }
    }
}
