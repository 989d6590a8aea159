/*
 * Serializable root of a project file: the file list, one table per schema and the name of the
 * active schema. ReadFromFile and WriteToFile move it between JSON text and disk.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace TitleBlock.Project
{
    public class TitleBlockProjectData
    {
        public string TitleBlockVersion { get; set; } = "N/A";
        public string ActiveSchema { get; set; } = "";
        public List<ProjectFileEntry> Files { get; set; } = new List<ProjectFileEntry>();
        public List<ProjectTable> Tables { get; set; } = new List<ProjectTable>();
        public bool PendingChanges { get; set; } = false;

        public ProjectTable GetActiveTable()
        {
            // Returns the first table whose Schema equals ActiveSchema exactly, or null when none
            // matches.
            int index = Tables.FindIndex((ProjectTable table) => { return table.Schema == ActiveSchema; });
            if (index != -1)
            {
                return Tables[index];
            }
            return null;
        }

        public static TitleBlockProjectData ReadFromFile(string path)
        {
            // A zero-length file gives default data instead of being deserialized; a missing file
            // throws from FileInfo.Length.
            if (new FileInfo(path).Length == 0)
            {
                return new TitleBlockProjectData(); // return empty project data
            }
            return JsonConvert.DeserializeObject<TitleBlockProjectData>(File.ReadAllText(path));
        }

        public static void WriteToFile(string path, TitleBlockProjectData titleBlockProj)
        {
            try
            {
                string json = CustomProjectJsonWriter.Serialize(titleBlockProj);
                File.WriteAllText(path, json);
            }
            catch (Exception e) { throw e; }
        }
    }
}
