/*
 * Holds the active title block project and its backup as static state shared across the add-in.
 * Setting a project records its error message. For a valid project it opens a backup at the source
 * path plus .tbkp, allowed without the usual extension and created if absent. It also stores the
 * source path in the settings so that TryLoadActiveProjectFromFileSpec can reopen it. Closing
 * optionally checks both files into ProjectWise, then clears the state and the stored path.
 */
using Bentley.Interop.MicroStationDGN;
using pwbridge.net;
using System;
using System.Collections.Generic;
using System.Windows;
using TitleBlock.Properties;
using TitleBlock.Utility;

namespace TitleBlock.Project
{
    /// <summary>
    /// Controller of the locally active project and its backup.
    /// </summary>
    public class ProjectManagement
    {
        public static Queue<string> ExceptionQueue { get; private set; } = new Queue<string>();
        private static string lastExceptionMessage = string.Empty;
        public static string LastExceptionMessage
        {
            get { return lastExceptionMessage; }

            // Only non-empty messages are kept. Each one is queued on ExceptionQueue and becomes
            // the last message, so assigning an empty string changes nothing.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    ExceptionQueue.Enqueue(value);
                    lastExceptionMessage = value;
                }
            }
        }

        #region Project Access

        private static TitleBlockProjectFile ActiveProject = null;
        private static TitleBlockProjectFile ActiveProjectBackup = null;

        public static bool IsActiveProjectValid()
        {
            return ActiveProject != null && ActiveProject.IsValid;
        }

        public static bool IsActiveProjectBackupValid()
        {
            return ActiveProjectBackup != null && ActiveProjectBackup.IsValid;
        }

        public static TitleBlockProjectFile GetActiveProject()
        {
            return ActiveProject;
        }

        public static TitleBlockProjectFile GetActiveProjectBackup()
        {
            return ActiveProjectBackup;
        }

        /// <summary>
        /// Throws NullReferenceException when no project has been set; check IsActiveProjectValid
        /// first.
        /// </summary>
        public static TitleBlockProjectData GetActiveProjectData()
        {
            return ActiveProject.Data;
        }

        public static TitleBlockProjectData GetActiveProjectBackupData()
        {
            return ActiveProjectBackup.Data;
        }

        public static ProjectTable GetActiveProjectTable()
        {
            return GetActiveProjectData().GetActiveTable();
        }

        public static ProjectTable GetActiveProjectBackupTable()
        {
            return GetActiveProjectBackupData().GetActiveTable();
        }

        #endregion

        #region Project Modification

        private static void SetActiveProject_SetupBackup()
        {
            // Set up backup project file
            if (ActiveProject.IsValid)
            {
                var projConstructParams = new ProjectFileParameters {
                    FileTypeExtensionRequired = false,
                    CreateDocumentIfDoesNotExist = true
                };
                ActiveProjectBackup = new TitleBlockProjectFile(ActiveProject.SourcePath + ProjectCommon.BackupFileExtension, projConstructParams);
            }
        }

        private static void SetActiveProjectCommon(TitleBlockProjectFile projFile)
        {
            ActiveProject = projFile;
            // The project's own error, possibly empty, is recorded before the backup is opened.
            LastExceptionMessage = projFile.LastExceptionMessage;
            SetActiveProject_SetupBackup();
            // The path is stored even for an invalid project. Once Program.Run has attached its
            // handler, this assignment also saves the settings file.
            Settings.Default.ProjectFileSpec = projFile.SourcePath;
        }

        public static void SetActiveProject(TitleBlockProjectFile projFile)
        {
            SetActiveProjectCommon(projFile);
        }

        public static void SetActiveProject(string sourcePath, ProjectFileParameters projFileParams = null)
        {
            SetActiveProjectCommon(new TitleBlockProjectFile(sourcePath, projFileParams));
        }

        public static bool TryLoadActiveProjectFromFileSpec()
        {
            // Reopens with default parameters, since null is passed for them.
            SetActiveProject(Settings.Default.ProjectFileSpec);
            return IsActiveProjectValid();
        }

        public static bool TryCloseActiveProject(bool checkIn)
        {
            bool hasError = false;
            // Records the message and marks the close as failed; only a failed check-in of the
            // main project makes the method return false.
            bool FalseWithError(string msg)
            {
                LastExceptionMessage = msg;
                hasError = true;
                return false;
            }


            if (IsActiveProjectValid())
            {
                // Check-in main project
                if (checkIn && ActiveProject.GetMode() == ProjectMode.Type.ProjectWise)
                {
                    if (!ActiveProject.TryCheckIn()) FalseWithError("Failed to check-in project file.");

                    // A backup check-in failure is only logged and does not affect the result.
                    if (IsActiveProjectBackupValid() && !ActiveProjectBackup.TryCheckIn())
                        Program.Log("Failed to check-in project backup file: " + ActiveProjectBackup.SourcePath);
                }
            }

            // The state is cleared whether or not check-in succeeded.
            ActiveProject = null;
            ActiveProjectBackup = null;
            Settings.Default.ProjectFileSpec = string.Empty;

            return !hasError;
        }

        #endregion

        #region Project Output

        public static void WriteActiveProject(bool writeBackup = true)
        {
            // The backup receives the active project's data, not the backup's own data, before the
            // main project is written.
            if (writeBackup && IsActiveProjectBackupValid())
                TitleBlockProjectData.WriteToFile(ActiveProjectBackup.LocalPath, ActiveProject.Data);
            if (IsActiveProjectValid()) ActiveProject.Write();
        }

        #endregion
    }
}
