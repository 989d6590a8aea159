/*
 * Wraps a schema name, library and category, taken directly or from an ApplicationSettingsSchema
 * entry, as one combo box item.
 */
using System.Resources;
using TitleBlock.Xml;

namespace TitleBlock
{
    public class DisciplineComboBoxObject
    {
        public string Schema { get; }
        public string Library { get; }
        public string Category { get; }

        public DisciplineComboBoxObject(string schema, string library, string category)
        {
            Schema = schema;
            Library = library;
            Category = category;
        }
        public DisciplineComboBoxObject(ApplicationSettingsSchema schema)
        {
            Schema = schema.name;
            Library = schema.library;
            Category = schema.category;
        }

        /// <summary>
        /// Only the library is returned, so a list showing these objects shows just the library
        /// text.
        /// </summary>
        public override string ToString()
        {
            return Library;
        }
    }
}
