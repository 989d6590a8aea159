/*
 * Holds the deserialized application settings in one static property shared by the whole program,
 * and offers lookups on it. InitAppSettings loads the XML from the Resources folder. It must
 * succeed before HelpFileName or GARTATORSectionNames are read, because those dereference
 * Deserialized directly.
 */
using System;
using System.Collections.Generic;
using TitleBlock.Xml;

namespace TitleBlock
{
    public static class ApplicationSettings
    {
        public static Xml.ApplicationSettings Deserialized
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the first schema whose name matches exactly. It returns false when settings are
        /// not loaded, no schema list exists, or nothing matches.
        /// </summary>
        public static bool TryFindSchemaByName(string name, out ApplicationSettingsSchema schemaOut)
        {
            schemaOut = null;
            if (null == Deserialized || null == Deserialized.Schema)
            {
                return false;
            }
            int index = Deserialized.Schema.FindIndex(schema => schema.name == name);
            if (index >= 0)
            {
                schemaOut = Deserialized.Schema[index];
                return true;
            }
            return false;
        }
        public static string HelpFileName => Deserialized.HelpFileName.name;
        public static List<ApplicationSettingsGARTATORSectionNames> GARTATORSectionNames => Deserialized.GARTATORSectionNames;

        #region Private Methods

        /// <summary>
        /// A non-numeric string such as "abc" is logged and yields 8.
        /// </summary>
        private static int GetIntView(string view)
        {
            try
            {
                return Convert.ToInt32(view);
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
            return 8;
        }
        public static bool InitAppSettings()
        {
            try
            {
                var dataFile = ApplicationFolders.AppResources + "\\TitleBlock.AppSettings.xml";
                Active.InfoMessage(dataFile);
                // The path is logged only when the file exists, but deserialization is attempted
                // either way. Any exception is logged and gives false.
                if (System.IO.File.Exists(dataFile) == true)
                {
                    Program.Log("Doc Path = " + dataFile);
                }
                Deserialized = Xml.ApplicationSettings.DeserializeFromFile(dataFile);
                return Deserialized != null;
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }

            return false;
        }

        #endregion
    }
}
