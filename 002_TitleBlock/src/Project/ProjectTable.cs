/*
 * Holds one schema's table in column-major form: each field carries a name and a list of values,
 * and row i is the i-th value of every field. ToDataTable pivots this into a row-major DataTable,
 * UpdateFromDataTable copies an edited DataTable back, and RemoveRowFromProjectTable deletes one
 * row index from every field. Instances are read and written as part of TitleBlockProjectData.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TitleBlock.Project
{
    public class ProjectTable
    {
        public string Schema { get; set; } = "";
        public List<ProjectTableField> Fields { get; set; } = new List<ProjectTableField>();
        public List<int> UnsynchedCellIndices { get; set; } = new List<int>();

        /// <summary>
        /// Rows are built by position: the first field that reaches index i starts row i, and later
        /// fields append to it. With A=[1,2] and B=[3], the rows are [1,3] and [2], and the missing
        /// B cell takes the column default, DBNull. Returns null when there are no fields.
        /// </summary>
        public DataTable ToDataTable()
        {
            if (Fields.Count == 0) { return null; }

            DataTable table = new DataTable();
            List<List<string>> rows = new List<List<string>>();
            foreach (ProjectTableField field in Fields)
            {
                DataColumn column = new DataColumn(field.Name);
                column.AllowDBNull = true;
                table.Columns.Add(column);

                for (int i = 0; i < field.Values.Count; ++i)
                {
                    if (rows.Count == i)
                    {
                        rows.Add(new List<string>() { field.Values[i] });
                    }
                    else
                    {
                        rows[i].Add(field.Values[i]);
                    }
                }
            }
            foreach (var row in rows)
            {
                table.Rows.Add(row.ToArray());
            }

            return table;
        }

        /// <summary>
        /// Removes the row whose ElementId equals elementId and whose File value contains
        /// dgnfilespec; returns false when there is no File column or no row matches both.
        /// </summary>
        public bool RemoveRowFromProjectTable(string dgnfilespec, string elementId)
        {
            int idIndex = -1;
            ProjectTableField fileCol = Fields.FirstOrDefault(x => x.Name.ToLower().Equals("file"));
            if (fileCol == null)
            {
                return false;
            }

            // Searches every field named ElementId in any case. Within each, matches of elementId
            // are walked until one whose row's File value contains dgnfilespec, and that row index
            // is then removed from all fields.
            foreach (var idCol in Fields.FindAll(x => x.Name.ToLower().Equals("elementid")).ToList())
            {
                idIndex = idCol.Values.FindIndex(id => id == elementId);
                // Contains is a substring test, so a dgnfilespec of a.dgn also matches a File
                // value of data.dgn.
                while (idIndex > -1 && !fileCol.Values[idIndex].Contains(dgnfilespec))
                {
                    idIndex = idCol.Values.FindIndex(idIndex + 1, id => id == elementId);
                }
                if (idIndex > -1) { break; }
            }

            if (idIndex > -1)
            {
                for (int i = 0; i < Fields.Count; i++)
                {
                    Fields[i].Values.RemoveAt(idIndex);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the DataTable to start with the same columns in the same order, compared
        /// case-sensitively by name. It must also have at least as many rows as any field. Extra
        /// trailing columns become new fields, then every cell is overwritten from the table, with
        /// DBNull stored as an empty string.
        /// </summary>
        public void UpdateFromDataTable(DataTable dataTable)
        {
            if (dataTable.Columns.Count < Fields.Count)
            {
                throw new Exception("Data table has less fields than the project table: " + dataTable.Columns.Count + " vs. " + Fields.Count);
            }

            for (int i = 0; i < Fields.Count; i++)
            {
                if (dataTable.Columns[i].ColumnName != Fields[i].Name)
                {
                    throw new Exception("Field name mismatch: " + dataTable.Columns[i].ColumnName + " vs. " + Fields[i].Name);
                }
            }

            for (int i = 0; i < Fields.Count; i++)
            {
                if (dataTable.Rows.Count < Fields[i].Values.Count)
                {
                    throw new Exception("Data table has less rows than a project table column.");
                }
            }

            // New fields are pre-filled with empty strings for every row so the overwrite pass
            // below can index them.
            for (int i = Fields.Count; i < dataTable.Columns.Count; i++)
            {
                var field = new ProjectTableField();
                field.Name = dataTable.Columns[i].ColumnName;
                while (field.Values.Count < dataTable.Rows.Count) { field.Values.Add(""); }
                Fields.Add(field);
            }

            // Grows existing fields to the table's row count, a DBNull cell as null; the pass
            // below then rewrites every cell anyway.
            for (int i = 0; i < Fields.Count; ++i)
            {
                for (int j = Fields[i].Values.Count; j < dataTable.Rows.Count; ++j)
                {
                    Fields[i].Values.Add(dataTable.Rows[j].ItemArray[i] as string);
                }
            }

            // After growth each field holds exactly dataTable.Rows.Count values, because the
            // earlier check forbids fields longer than the table, so every index j here is in
            // range.
            for (int i = 0; i < dataTable.Columns.Count; ++i)
            {
                for (int j = 0; j < dataTable.Rows.Count; ++j)
                {
                    string value = dataTable.Rows[j].Field<string>(i);
                    Fields[i].Values[j] = value == null ? "" : value;
                }
            }
        }
    }

    public class ProjectTableField
    {
        public string Name { get; set; } = "";
        public List<string> Values { get; set; } = new List<string>();
    }
}
