using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using pwbridge.net;
using TitleBlock.Project;
using TitleBlock.ProjectWise;
using Xunit;
using Legacy = TitleBlock.Project.Legacy.CsvAndJsonSystem;
using static TitleBlock.Tests.ProjectFileTests;

namespace TitleBlock.Tests
{
    /// <summary>ProjectWise through pwbridge.net and the stand-in bridge, in a datasource of its own.</summary>
    public class ProjectWiseTests
    {
        readonly string datasource = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string workdir;

        /// <summary>
        /// These variables are set for the whole process, so tests running at the same time would
        /// see each other's datasource; the assembly's CollectionBehavior keeps them sequential.
        /// </summary>
        public ProjectWiseTests()
        {
            workdir = datasource + "-work";
            Directory.CreateDirectory(Path.Combine(datasource, "Documents", "Alpha"));
            Environment.SetEnvironmentVariable("PW_DATASOURCE", datasource);
            Environment.SetEnvironmentVariable("PW_WORKDIR", workdir);
        }

        /// <summary>
        /// Spaces are written as they are here; the bridge's own URIs spell them "&amp;space;", as
        /// the renaming test shows.
        /// </summary>
        string Uri(string name) => "pw://localhost:" + Path.GetFileName(datasource) + "/Documents/Alpha/" + name;

        string ServerFile(string name) => Path.Combine(datasource, "Documents", "Alpha", name);

        /// <summary>
        /// The write goes to the checked-out local copy, so the server copy keeps an empty schema
        /// until closing checks the project in.
        /// </summary>
        void CreateProject(string name)
        {
            ProjectManagement.SetActiveProject(Uri(name), new ProjectFileParameters { CreateDocumentIfDoesNotExist = true });
            ProjectManagement.GetActiveProjectData().ActiveSchema = "RoadwayTitleBlock";
            ProjectManagement.WriteActiveProject();
        }

        [Fact]
        public void InitializesAndDescribesAFailedCall()
        {
            Assert.True(ProjectWiseManagement.InitializeSupport(false));
            // The path is given with backslashes and a trailing one, and the test expects -1 and a
            // message whose last line shows it with forward slashes and no trailing slash.
            Assert.Equal(-1, PwBridge.GetProjectIdByNamePath(@"Alpha\Missing\"));
            Assert.Equal("[2]\nProject not found.\nAlpha/Missing\n", PwBridge.ErrorMessage());
            var workingDirectory = new StringBuilder(256);
            Assert.True(PwBridge.GetWorkingDirectory(ref workingDirectory));
            Assert.Equal(workdir, workingDirectory.ToString());
        }

        [Fact]
        public void ProjectIsMadeFromTheTemplateCheckedOutAndCheckedIn()
        {
            // Without CreateDocumentIfDoesNotExist, a URI with no document behind it is refused.
            var refused = new TitleBlockProjectFile(Uri("p.tbproj"));
            Assert.False(refused.IsValid);
            Assert.StartsWith("The document does not appear to exist", refused.LastExceptionMessage);

            CreateProject("p.tbproj");
            Assert.True(ProjectManagement.IsActiveProjectValid());
            // The local copy lies under the work folder, at the document's folder path below
            // Documents.
            Assert.Equal(Path.Combine(workdir, "Alpha", "p.tbproj"), ProjectManagement.GetActiveProject().LocalPath);
            Assert.True(ProjectManagement.IsActiveProjectBackupValid());
            Assert.True(File.Exists(ServerFile("p.tbproj.tbkp")));
            Assert.Equal("", TitleBlockProjectData.ReadFromFile(ServerFile("p.tbproj")).ActiveSchema);

            Assert.True(ProjectManagement.TryCloseActiveProject(true));
            Assert.Equal("RoadwayTitleBlock", TitleBlockProjectData.ReadFromFile(ServerFile("p.tbproj")).ActiveSchema);
            Assert.Equal("RoadwayTitleBlock", TitleBlockProjectData.ReadFromFile(ServerFile("p.tbproj.tbkp")).ActiveSchema);
            // After closing, the backup is still on the server but no longer checked out to this
            // user.
            Assert.True(ProjectCommon.TryGetDocumentIdsFromUri(Uri("p.tbproj.tbkp"), out var proj, out var doc));
            Assert.False(PwBridge.IsDocumentCheckedOutToMe(proj, doc));

            var mixed = new TitleBlockProjectData();
            mixed.Tables.Add(ProjectFileTests.Table("/tmp/a.dgn"));
            TitleBlockProjectData.WriteToFile(ServerFile("mixed.tbproj"), mixed);
            // An on-disk drawing path in a ProjectWise project is refused as mode mixing, as it is
            // the other way round on disk.
            var project = new TitleBlockProjectFile(Uri("mixed.tbproj"));
            Assert.False(project.IsValid);
            Assert.StartsWith("Mode mixing", project.LastExceptionMessage);
        }

        [Fact]
        public void UpdateServerCopyKeepsTheProjectCheckedOut()
        {
            CreateProject("p.tbproj");

            // As MainUC.UpdateServerCopyMenuItem_Click does it.
            Assert.True(ProjectCommon.TryGetDocumentIdsFromUri(ProjectManagement.GetActiveProject().SourcePath, out int doc_id, out int repo));
            // Refreshing pushes the local copy to the server while the checkout stays, so the
            // server shows the schema and the document is still held.
            Assert.True(PwBridge.RefreshDocumentServerCopy(doc_id, repo));

            Assert.Equal("RoadwayTitleBlock", TitleBlockProjectData.ReadFromFile(ServerFile("p.tbproj")).ActiveSchema);
            Assert.True(PwBridge.IsDocumentCheckedOutToMe(doc_id, repo));
            ProjectManagement.TryCloseActiveProject(true);
        }

        [Fact]
        public void ANewDocumentIsRenamedAndFoundByItsUri()
        {
            // As MainUC.NewProject_ProjectWise does once its dialog has made the document.
            Directory.CreateDirectory(ServerFile("Sub Folder"));
            int projectId = PwBridge.GetProjectIdByNamePath(@"Alpha\Sub Folder\");
            // Created from the template under the bare name "north", then renamed with
            // ModifyDocument so its file name carries the extension that the URI check below
            // expects.
            int documentId = PwBridge.CreateNewDocument(projectId, TitleBlockProjectFile.TemplateTbprojPath, "north", "");
            Assert.True(PwBridge.ModifyDocument(projectId, documentId, null, "north.tbproj", null));
            IntPtr item = IntPtr.Zero;
            // The item is freed right after the URI is read, before any assertion can leave it
            // allocated.
            PwBridge.AllocateAADOC_Item(documentId, projectId, ref item);
            Assert.True(PwBridge.GetURIFromDocument(item, out var uri));
            PwBridge.FreeAADOC_Item(item);

            // The space in the folder name comes back as "&space;", and the test turns it back
            // into a space before TitleBlockProjectFile opens the URI.
            Assert.Equal(Uri("Sub&space;Folder/north.tbproj"), uri);
            Assert.True(new TitleBlockProjectFile(uri.Replace("&space;", " ")).IsValid);
            // A copy within the same project gets a new positive id and can be found by its new
            // name.
            Assert.True(PwBridge.CopyDocument(projectId, documentId, projectId, "south.tbproj") > 0);
            Assert.True(PwBridge.DocumentExistsByName(projectId, "south.tbproj"));
        }

        [Fact]
        public void LegacyCsvProjectsGetTheirJsonBesideThemAndCheckInWhenEmpty()
        {
            // On disk, the missing JSON is made beside the CSV and lists the CSV's drawings.
            var csvPath = TempPath(".csv");
            // The quoted path keeps its comma, and the JSON is found by replacing ".csv" with
            // "-builder.json" in the CSV's path.
            File.WriteAllText(csvPath, "File,Model\n\"/tmp/a, b.dgn\",Default\n");
            Assert.True(new Legacy.ProjectCsv(csvPath).OpenMatchingProjectJson(true, true, false).IsValid);
            Assert.Equal("/tmp/a, b.dgn", Legacy.ProjectData.ReadFromFile(csvPath.Replace(".csv", "-builder.json")).Files[0].Path);

            // In ProjectWise, an empty CSV has no drawings to check in.
            File.WriteAllText(ServerFile("p.csv"), "");
            var csv = new Legacy.ProjectCsv(Uri("p.csv"));
            Assert.True(csv.IsValid);
            // An empty CSV lists no drawings, and checking in its File column still succeeds.
            Assert.True(csv.TryCheckInOfFileColumn());
        }

        /// <summary>
        /// Bound to the C library by the name libc, so Answer runs only where that name resolves.
        /// </summary>
        [DllImport("libc")] static extern int pipe(int[] fds);
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int target);
        [DllImport("libc")] static extern int write(int fd, byte[] data, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        /// <summary>Runs a console dialog of the bridge with the answer on its standard input.</summary>
        static T Answer<T>(string answer, Func<T> dialog)
        {
            // The whole answer goes into the pipe and the write end is closed, so the dialog reads
            // the answer and then end of file. File descriptor 0 is saved with dup and pointed at
            // the read end, and the finally block restores it and closes both the saved and the
            // pipe descriptors even when the dialog throws.
            var fds = new int[2];
            var bytes = Encoding.UTF8.GetBytes(answer);
            pipe(fds);
            write(fds[1], bytes, (IntPtr)bytes.Length);
            close(fds[1]);
            int stdin = dup(0);
            dup2(fds[0], 0);
            try { return dialog(); }
            finally { dup2(stdin, 0); close(stdin); close(fds[0]); }
        }

        [Fact]
        public void SelectionDialogsListTheChosenDocumentsOrCancel()
        {
            File.WriteAllText(ServerFile("a.dgn"), "");
            File.WriteAllText(ServerFile("b.dgn"), "");
            var files = new List<string> { "kept.dgn" };

            // As ProjectDrawings.OpenFilesFromProjectWise asks for drawings; an unknown URI is asked again.
            Assert.True(Answer(Uri("a.dgn") + "\n" + Uri("missing.dgn") + "\n" + Uri("b.dgn") + "\n\n", () => PwBridge.SelectDocumentsWithDialog(files)));
            Assert.Equal(new[] { "kept.dgn", Uri("a.dgn"), Uri("b.dgn") }, files);
            // An empty first line cancels, returns false and leaves the three entries unchanged.
            Assert.False(Answer("\n", () => PwBridge.SelectDocumentsWithDialog(files)));
            Assert.Equal(3, files.Count);
        }

        [Fact]
        public void CreateWithDialogHandsBackANameLongerThanTheFileGiven()
        {
            var source = TempPath(".tbproj");
            File.Copy(TitleBlockProjectFile.TemplateTbprojPath, source);
            int projectId = 0, documentId = 0;

            // As MainUC.NewProject_ProjectWise asks for the new project's document.
            var fileName = new StringBuilder(source);
            // The builder starts with the source's path and is expected back holding only the new
            // document's name, which is longer than the source's file name, with the folder Alpha
            // taken from the answer.
            Assert.Equal(PwBridge.DialogReturnCode.Success, Answer("Alpha/a-project-name-longer-than-its-source.tbproj\n",
                () => PwBridge.CreateDocumentWithDialogV2(ref fileName, ref projectId, ref documentId)));
            Assert.Equal("a-project-name-longer-than-its-source.tbproj", fileName.ToString());

            string name = source;
            // The older call works on a string and returns an int, 1 in this case, where V2
            // returns DialogReturnCode.Success.
            Assert.Equal(1, Answer("Alpha/another-project-name-longer-than-its-source.tbproj\n", () => PwBridge.CreateDocumentWithDialog(ref name, ref projectId, ref documentId)));
            Assert.Equal("another-project-name-longer-than-its-source.tbproj", name);
        }

        [Fact]
        public void DrawingsAreCheckedOutAndOnlyTheirHolderChecksThemIn()
        {
            File.WriteAllText(ServerFile("a.dgn"), "drawing");
            // Opening a drawing by URI checks it out: the local copy holds the server's text and
            // the drawing is held by this user.
            var dgn = new ProjectDgn(Uri("a.dgn"));
            Assert.True(dgn.IsValid);
            Assert.Equal("drawing", File.ReadAllText(dgn.LocalPath));

            Assert.True(ProjectCommon.TryGetDocumentIdsFromUri(Uri("a.dgn"), out var proj, out var doc));
            Assert.True(PwBridge.IsDocumentCheckedOutToMe(proj, doc));
            Assert.True(PwBridge.DocumentCheckIn(proj, doc));
            // A second check-in fails once the drawing is no longer held.
            Assert.False(PwBridge.DocumentCheckIn(proj, doc));

            var local = new StringBuilder(256);
            Assert.True(PwBridge.DocumentCheckOut(ref local, proj, doc));
            // Checking out again reuses the same local path, and a copy-out gives a separate file
            // with the server's text.
            Assert.Equal(dgn.LocalPath, local.ToString());
            var copy = new StringBuilder(256);
            Assert.True(PwBridge.DocumentCopyOut(ref copy, proj, doc));
            Assert.Equal("drawing", File.ReadAllText(copy.ToString()));
        }
    }
}
