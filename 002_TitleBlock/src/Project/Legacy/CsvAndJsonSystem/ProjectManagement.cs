/*
 * Keeps the open project as one CSV, its matching JSON and a backup of each, held in a private
 * singleton and reached only through static methods. SetCsv accepts a project only when both CSV
 * and JSON are valid. It then records the CSV path in the ProjectFileSpec setting and opens the
 * backups without letting their failure stop the switch. TryLoadProjectFromFileSpec reopens the
 * project named by that setting. TryCloseCurrentProject can check everything back in to
 * ProjectWise, then clears all four references and the setting. Error texts pass through
 * LastExceptionMessage, which also queues them.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using Microsoft.Win32;
using Newtonsoft.Json;
using pwbridge.net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Resources;
using System.Runtime.Versioning;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Serialization;
using TitleBlock.Objects;
using TitleBlock.ProjectWise;
using TitleBlock.Xml;

namespace TitleBlock.Project.Legacy.CsvAndJsonSystem {
    public class ProjectManagement {
        /// <summary>
        /// Every non-empty message assigned to LastExceptionMessage is appended here, so the queue
        /// keeps the full history while LastExceptionMessage holds only the newest.
        /// </summary>
        public static Queue<string> ExceptionQueue { get; private set; } = new Queue<string>();

        private static string lastExceptionMessage = string.Empty;

        public static string LastExceptionMessage {
            get { return lastExceptionMessage; }
            private set {
                // A null or empty value is ignored, so it neither clears the last message nor adds
                // an empty entry to the queue.
                if (!string.IsNullOrEmpty(value)) {
                    ExceptionQueue.Enqueue(value);
                    lastExceptionMessage = value;
                }
            }
        }

        private static ProjectManagement projCsvMgmt = new ProjectManagement(); // Singleton.
        private ProjectManagement() { }
        private ProjectCsv projCsv;
        private ProjectJson projJson;
        private ProjectCsv projCsvBkp;
        private ProjectJson projJsonBkp;

        /// <summary>
        /// Only failures inside SetCsv are caught and turned into false. The ProjectCsv is built
        /// before the try, so an exception from constructing it reaches the caller.
        /// </summary>
        public static bool TryLoadProjectFromFileSpec() {
            var csv                                                   = new ProjectCsv(TitleBlock.Properties.Settings.Default.ProjectFileSpec);
            try {
                ProjectManagement.SetCsv(csv);
                return true;
            }
            catch (System.Exception exception) {
                ProjectManagement.LastExceptionMessage                =  exception.Message;
                TitleBlock.Program.LogEx(exception);
                return false;
            }
        }
        private static bool IsProjectFileValid(ProjectFileBase projFile) { return projFile != null && projFile.IsValid; }
        public static bool IsCsvValid() { return IsProjectFileValid(projCsvMgmt.projCsv); }
        public static bool IsJsonValid() { return IsProjectFileValid(projCsvMgmt.projJson); }
        public static bool IsCsvBackupValid() { return IsProjectFileValid(projCsvMgmt.projCsvBkp); }
        public static bool IsJsonBackupValid() { return IsProjectFileValid(projCsvMgmt.projJsonBkp); }
        /// <summary>
        /// Both calls assume a project is set. After TryCloseCurrentProject, projCsv is null and
        /// these throw NullReferenceException, so check IsCsvValid first.
        /// </summary>
        public static DataTable CsvToDataTable() { return projCsvMgmt.projCsv.ToDataTable(); }
        public static string LastCsvExceptionMessage() { return projCsvMgmt.projCsv.LastExceptionMessage; }

        public static void SetCsv(ProjectCsv csv) {
            if (!csv.IsValid) { throw new System.Exception("SetCsv(csv): Project CSV is invalid."); }
            // The JSON is opened and checked before any field changes, so a rejected CSV or JSON
            // leaves the previously loaded project and its backups in place.
            var json                                                  = csv.OpenMatchingProjectJson(true, true, true);
            if (!json.IsValid) { throw new System.Exception("SetCsv(csv): Project JSON is invalid."); }
            ProjectManagement.projCsvMgmt.projCsv                     = csv;
            ProjectManagement.projCsvMgmt.projJson                    = json;
            // Storing the path here is what lets TryLoadProjectFromFileSpec reopen the same
            // project later.
            TitleBlock.Properties.Settings.Default.ProjectFileSpec    = ProjectManagement.projCsvMgmt.projCsv.SourcePath;
            SetCsv_Backups();
        }

        /// <summary>
        /// Works like the one-argument overload, but uses the caller's JSON instead of opening the
        /// one that matches the CSV, so the caller must pair them correctly.
        /// </summary>
        public static void SetCsv(ProjectCsv csv, ProjectJson json) {
            if (!csv.IsValid) { throw new System.Exception("SetCsv(csv,json): Project CSV is invalid."); }
            if (!json.IsValid) { throw new System.Exception("SetCsv(csv,json): Project JSON is invalid."); }
            ProjectManagement.projCsvMgmt.projCsv                     = csv;
            ProjectManagement.projCsvMgmt.projJson                    = json;
            TitleBlock.Properties.Settings.Default.ProjectFileSpec    = ProjectManagement.projCsvMgmt.projCsv.SourcePath;
            SetCsv_Backups();
        }

        /// <summary>
        /// The backup path is the CSV source path with ProjectCommon.BackupFileExtension appended,
        /// and the file is created if it does not exist. Failures become a MicroStation message
        /// center warning plus a log entry and are never thrown, so SetCsv still succeeds without
        /// backups. The backup fields are assigned only once both backup files are valid.
        /// </summary>
        private static void SetCsv_Backups() {
            try {
                var backupCsv                                         = new ProjectCsv(projCsvMgmt.projCsv.SourcePath + ProjectCommon.BackupFileExtension, new ProjectFileParameters() { FileTypeExtensionRequired = false, CreateDocumentIfDoesNotExist = true });
                if (!backupCsv.IsValid) {
                    TitleBlock.Program.microstation.MessageCenter.AddMessage(backupCsv.LastExceptionMessage, "", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
                    TitleBlock.Program.Log(backupCsv.LastExceptionMessage);
                    return;
                }
                var backupJson                                        = backupCsv.OpenMatchingProjectJson(true, true, false);
                if (!backupJson.IsValid) {
                    TitleBlock.Program.microstation.MessageCenter.AddMessage(backupJson.LastExceptionMessage, "", MsdMessageCenterPriority.msdMessageCenterPriorityWarning, false);
                    TitleBlock.Program.Log(backupJson.LastExceptionMessage);
                    return;
                }
                ProjectManagement.projCsvMgmt.projCsvBkp              = backupCsv;
                ProjectManagement.projCsvMgmt.projJsonBkp             = backupJson;
            }
            catch (System.Exception exception) {
                TitleBlock.Program.LogEx(exception);
            }
        }

        public static ProjectCsv  GetCsv()        { return projCsvMgmt.projCsv;       }
        public static ProjectJson GetJson()       { return projCsvMgmt.projJson;      }
        public static ProjectCsv  GetCsvBackup()  { return projCsvMgmt.projCsvBkp;    }
        public static ProjectJson GetJsonBackup() { return projCsvMgmt.projJsonBkp;   }

        /// <summary>
        /// Check-in runs only when checkIn is set and the CSV is in ProjectWise mode. The order is
        /// CSV, JSON, backups, then the files named in the CSV File column. Backup failures are
        /// only logged and do not change the result. The references and ProjectFileSpec are cleared
        /// even when a step fails, so the project closes either way, and the return value only
        /// reports whether the checked steps succeeded.
        /// </summary>
        public static bool TryCloseCurrentProject(bool checkIn) {
            var hasError                                              = false;
            // Each failure appends to the previous failure's message, so the final
            // LastExceptionMessage lists every failed step, one per line.
            bool FalseWithError(string msg) { LastExceptionMessage    = msg; hasError = true; return false; }
            if (IsCsvValid()) {
                if (checkIn && ProjectManagement.projCsvMgmt.projCsv.GetMode() == ProjectMode.Type.ProjectWise) {
                    if (!ProjectManagement.projCsvMgmt.projCsv.TryCheckIn()) { FalseWithError("Failed to check-in project CSV."); }
                    // projJson needs no null check here, because both SetCsv overloads store the
                    // CSV only together with a valid JSON.
                    if (!ProjectManagement.projCsvMgmt.projJson.TryCheckIn()) { FalseWithError((hasError ? LastExceptionMessage + "\n" : "") + "Failed to check-in project JSON."); }
                    if (IsCsvBackupValid() && !ProjectManagement.projCsvMgmt.projCsvBkp.TryCheckIn()) { TitleBlock.Program.Log("Failed to check-in CSV backup: " + ProjectManagement.projCsvMgmt.projCsvBkp.SourcePath); }
                    if (IsJsonBackupValid() && !ProjectManagement.projCsvMgmt.projJsonBkp.TryCheckIn()) { TitleBlock.Program.Log("Failed to check-in JSON backup: " + ProjectManagement.projCsvMgmt.projJsonBkp.SourcePath); }
                    // Example: if the CSV and File column check-ins fail but the JSON succeeds,
                    // LastExceptionMessage ends as "Failed to check-in project CSV.\nFailed to
                    // check-in files in the CSV File column." and the method returns false.
                    if (!ProjectManagement.projCsvMgmt.projCsv.TryCheckInOfFileColumn()) { FalseWithError((hasError ? LastExceptionMessage + "\n" : "") + "Failed to check-in files in the CSV File column."); }
                }
            }
            ProjectManagement.projCsvMgmt.projCsv                     = null;
            ProjectManagement.projCsvMgmt.projJson                    = null;
            ProjectManagement.projCsvMgmt.projCsvBkp                  = null;
            ProjectManagement.projCsvMgmt.projJsonBkp                 = null;
            TitleBlock.Properties.Settings.Default.ProjectFileSpec    = string.Empty;
            return !hasError;
        }
        /// <summary>
        /// The name is derived by replacing ".csv", so "site.csv" becomes "site.bkp.csv". This
        /// needs a current project, because GetCsv returns null after a close.
        /// </summary>
        public static void CreateProjectBackup() { var backUp = new ProjectCsv(ProjectManagement.GetCsv().SourcePath.Replace(".csv", ".bkp.csv")); }

    }
}
