using System;
using TitleBlock.Utility;

namespace TitleBlock.Project
{
    /// <summary>
    /// A garbage-collection-agnostic file representation.
    /// File's <see cref="SourcePath"/> and <see cref="LocalPath"/> remain available until
    /// the file is freed using <see cref="TryFree"/>.
    /// </summary>
    public abstract class ProjectFileBase
    {
        /// <summary>
        /// The source path of the file.
        /// For local files, this is just the local path.
        /// For ProjectWise files, this is the "pw:\\" path.
        /// For non-titleblock files, this is the local path to the file from which a titleblock file was derived.
        /// </summary>
        public string SourcePath { get; protected set; }

        /// <summary>
        /// The local path of the file.
        /// For local files, this is the same as the <see cref="SourcePath"/>.
        /// For ProjectWise files, this is the checkout path.
        /// For non-titleblock files, this is the path to the accompanying temporary backup metadata file.
        /// </summary>
        public string LocalPath { get; protected set; }

        /// <summary>
        /// False until construction succeeds.
        /// </summary>
        public bool IsValid { get; protected set; }

        public string LastExceptionMessage { get; protected set; } = "";

        /// <summary>
        /// Returns None for an invalid file; otherwise the mode comes from the pw: prefix of
        /// SourcePath.
        /// </summary>
        public ProjectMode.Type GetMode()
        {
            if (IsValid) return ProjectMode.GetFromPath(SourcePath);
            return ProjectMode.Type.None;
        }

        /// <summary>
        /// These act on SourcePath. For files on disk, check-in does nothing and returns true.
        /// </summary>
        public bool TryCheckIn()
        {
            return ProjectCommon.TryCheckIn(SourcePath);
        }

        public bool TryFree()
        {
            return ProjectCommon.TryFree(SourcePath);
        }

        /// <summary>
        /// Both paths are passed because ProjectWise backups copy from LocalPath, while file system
        /// backups copy from SourcePath.
        /// </summary>
        public bool TrySaveBackup()
        {
            return ProjectCommon.TrySaveBackup(SourcePath, LocalPath);
        }
    }
}
