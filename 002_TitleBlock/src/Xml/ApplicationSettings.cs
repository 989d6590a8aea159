using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TitleBlock.Xml {
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ApplicationSettings {

        private List<ApplicationSettingsSchema> schemaField;

        private List<ApplicationSettingsGARTATORSectionNames> sectionName;


        private ApplicationSettingsHelpFileName helpFileNameField;

        /// <summary>
        /// Throws if the file is missing or its XML does not match this type; the reader is closed
        /// either way.
        /// </summary>
        public static ApplicationSettings DeserializeFromFile(string path) {
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));
            using(System.IO.TextReader reader = new System.IO.StreamReader(path)) {
                return (ApplicationSettings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Each repeated "Schema" element becomes one list item instead of one wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Schema")]
        public List<ApplicationSettingsSchema> Schema {
            get {
                return this.schemaField;
            }
            set {
                this.schemaField = value;
            }
        }

        public ApplicationSettingsHelpFileName HelpFileName {
            get {
                return this.helpFileNameField;
            }
            set {
                this.helpFileNameField = value;
            }
        }

        /// <summary>
        /// Repeated "GARTATORSectionNames" elements map straight into this list; if none are present
        /// the list stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("GARTATORSectionNames")]
        public List<ApplicationSettingsGARTATORSectionNames> GARTATORSectionNames {
            get {
                return this.sectionName;
            }
            set {
                this.sectionName = value;
            }
        }
    }
}
