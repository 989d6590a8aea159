/*
 * Shared operations for project files held either on disk or in ProjectWise, chosen by ProjectMode
 * from the path prefix. A ProjectWise path is resolved in fixed steps: string to moniker array,
 * first moniker, document GUID, then project and document ids. Those ids drive check-out,
 * check-in, freeing and copying. Backups are named as the source path plus .tbkp, and are written
 * either as a plain file copy or as a ProjectWise document. Failures are reported by returning
 * false; CheckOut is the one that throws instead.
 */
using pwbridge.net;
using System;
using System.IO;
using System.Text;
using TitleBlock.Utility;

namespace TitleBlock.Project
{
    public class ProjectCommon
    {
        /// <summary>
        /// The case-sensitive extension used for all titleblock backup project files.
        /// </summary>
        public static readonly string BackupFileExtension = ".tbkp";

        /// <summary>
        /// Takes the part of the uri's directory after the first Documents folder as the project
        /// name path. Example: X\Documents\A\B\file.dgn gives directory X\Documents\A\B\ and name
        /// path A\B\. The method returns true once that folder is found, whatever id the lookup
        /// yields.
        /// </summary>
        public static bool TryGetProjectIdOfFileDirectory(string uri, out int projectId)
        {
            projectId = -1;
            var dir = Path.GetDirectoryName(uri) + "\\";

            var index = dir.IndexOf("Documents\\");
            if (index == -1) index = dir.IndexOf("Documents/");
            if (index == -1) return false;

            // Both separator spellings have the same length, so this offset works for either
            // match.
            var projPath = dir.Substring(index + "Documents\\".Length);

            projectId = PwBridge.GetProjectIdByNamePath(projPath);
            return true;
        }

        /// <summary>
        /// Only a valid file in ProjectWise mode gets a lookup; anything else returns false with
        /// projectId -1.
        /// </summary>
        public static bool TryGetProjectId(ProjectFileBase projFile, out int projectId)
        {
            projectId = -1;
            if (!projFile.IsValid) return false;
            if (projFile.GetMode() != ProjectMode.Type.ProjectWise) return false;
            return TryGetProjectIdOfFileDirectory(projFile.SourcePath, out projectId);
        }

        #region Try Save Backup

        private static bool TrySaveBackup_FileSystem(string sourcePath)
        {
            // Copies the text line by line into source path plus .tbkp; WriteAllLines replaces any
            // earlier backup.
            if (!File.Exists(sourcePath)) return false;

            File.WriteAllLines(sourcePath + BackupFileExtension, File.ReadAllLines(sourcePath));
            
            return true;
        }

        /// <summary>
        /// If the backup document already exists, it is checked out, its local copy is overwritten
        /// with the lines of localPath, and it is checked back in. Otherwise the source document is
        /// copied within the same project under the backup file name.
        /// </summary>
        private static bool TrySaveBackup_ProjectWise(string sourcePath, string localPath)
        {
            if (!TryGetDocumentIdsFromUri(sourcePath, out var projId, out var docId)) return false;

            var backupMoniker = sourcePath + BackupFileExtension;
            if(PwBridge.DocumentExistsByFileName(projId, backupMoniker))
            {
                if (!TryGetDocumentIdsFromUri(backupMoniker, out var bProjId, out var bDocId))
                    return false;

                var bLocalPathSb = new StringBuilder(256);
                if (!PwBridge.DocumentCheckOut(ref bLocalPathSb, bProjId, bDocId)) return false;

                var bLocalPath = bLocalPathSb.ToString();
                File.WriteAllLines(bLocalPath, File.ReadAllLines(localPath));

                if (!PwBridge.DocumentCheckIn(bProjId, bDocId)) return false;
            }
            else
            {
                // A negative result from the copy counts as failure.
                if (PwBridge.CopyDocument(projId, docId, projId, Path.GetFileName(backupMoniker)) < 0)
                    return false;
            }

            return true;
        }

        public static bool TrySaveBackup(string sourcePath, string localPath)
        {
            // GetFromPath only yields FileSystem or ProjectWise, so the default branch is just a
            // guard.
            switch (ProjectMode.GetFromPath(sourcePath))
            {
                case ProjectMode.Type.FileSystem:   return TrySaveBackup_FileSystem(sourcePath);
                case ProjectMode.Type.ProjectWise:  return TrySaveBackup_ProjectWise(sourcePath, localPath);
                default:                            return false;
            }
        }

        #endregion

        #region ProjectWise Specific

        public static bool TryGetDocumentIdsFromUri(string uri, out int projIdOut, out int  docIdOut)
        {
            var monikers = IntPtr.Zero;
            var moniker = IntPtr.Zero;
            var guid = IntPtr.Zero;
            // Locals stand in for the out parameters because C# lambdas cannot capture out
            // parameters. Both outputs stay -1 unless the whole chain succeeds.
            var docId = docIdOut = -1;
            var projId = projIdOut = -1;

            // Each step runs only if the previous one returned true, so a failed moniker or GUID
            // lookup stops before the id query.
            if (!SuccessChain.BreakOnFirst(
                () => PwBridge.StringsToMonikers(new[] { uri }, ref monikers),
                () => PwBridge.AccessArrayMoniker(monikers, 0, ref moniker),
                () => PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref guid),
                () => PwBridge.GetDocumentIdsByGUID(guid, ref docId, ref projId)
            )) return false;

            docIdOut = docId;
            projIdOut = projId;
            return true;
        }

        /// <summary>
        /// Non-ProjectWise paths count as success. A ProjectWise document is checked in only when
        /// it is checked out to the current user; otherwise nothing is done and the method returns
        /// true.
        /// </summary>
        public static bool TryCheckIn(string path)
        {
            // If file system's where you don't care about checking in
            if (ProjectMode.GetFromPath(path) != ProjectMode.Type.ProjectWise) return true;
            if (!TryGetDocumentIdsFromUri(path, out var projId, out var docId)) return false;

            if (PwBridge.IsDocumentCheckedOutToMe(projId, docId))
            {
                if (!PwBridge.DocumentCheckIn(projId, docId)) return false;
            }

            return true;
        }

        /// <summary>
        /// Throws with the uri in the message if the moniker, the GUID or the check-out fails. The
        /// local copy's path comes back through a 256-capacity builder.
        /// </summary>
        public static void CheckOut(string uri, out string checkedOutPath)
        {
            var monikers = IntPtr.Zero;
            var moniker = IntPtr.Zero;
            var guid = IntPtr.Zero;
            var checkedOutPathBuilder = new StringBuilder(256);

            // Get the moniker from the file path string
            if (!PwBridge.StringsToMonikers(new[] { uri }, ref monikers))
                throw new Exception("Failed to get moniker from URI of " + uri);
            
            PwBridge.AccessArrayMoniker(monikers, 0, ref moniker);

            // Get the GUID of the file from the moniker
            if(!PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref guid))
                throw new Exception("Failed to get GUID from moniker with URI of " + uri);
            
            // Check out the document using the GUID
            if(!PwBridge.Guid.DocumentCheckOut(guid, null, ref checkedOutPathBuilder))
                throw new Exception("Failed to check out document with URI of " + uri);
            else checkedOutPath = checkedOutPathBuilder.ToString();
        }

        /// <summary>
        /// Releases the document for the current user id, returning false at the first step that
        /// fails.
        /// </summary>
        public static bool TryFree(string uri)
        {
            var monikers = IntPtr.Zero;
            var moniker = IntPtr.Zero;
            var guid = IntPtr.Zero;

            if (!PwBridge.StringsToMonikers(new[] { uri }, ref monikers)) return false;
            PwBridge.AccessArrayMoniker(monikers, 0, ref moniker);
            if (!PwBridge.Guid.GetDocumentGuidFromMoniker(moniker, ref guid)) return false;
            if (!PwBridge.Guid.FreeDocument(guid, PwBridge.GetCurrentUserId())) return false;
            return true;
        }
        
        #endregion
    }
}
