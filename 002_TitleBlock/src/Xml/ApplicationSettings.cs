/*
 * Maps an XML settings file onto objects through XmlSerializer. DeserializeFromFile reads the
 * whole file into an ApplicationSettings root. Its repeated Schema elements each carry name,
 * library and category attributes and View children that list FieldName strings. The root also
 * holds GARTATORSectionNames groups of SectionName strings and a HelpFileName element with a name
 * attribute. Nothing here validates or fills defaults, so any element or attribute absent from the
 * file leaves its property null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TitleBlock.Xml {
    /// <summary>
    /// The XmlRoot attribute gives no element name, so the root element must be named
    /// ApplicationSettings and sit in no XML namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ApplicationSettings {

        private List<ApplicationSettingsSchema> schemaField;

        private List<ApplicationSettingsGARTATORSectionNames> gARTATORSectionNamesField;


        private ApplicationSettingsHelpFileName helpFileNameField;

        /// <summary>
        /// The reader is disposed by the using block even when deserialization fails. A missing
        /// file throws from StreamReader, and malformed XML or a different root element makes
        /// Deserialize throw InvalidOperationException.
        /// </summary>
        public static ApplicationSettings DeserializeFromFile(string path) {
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));
            using(System.IO.TextReader reader = new System.IO.StreamReader(path)) {
                return (ApplicationSettings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// XmlElement on a list means each Schema child of the root becomes one item, with no
        /// wrapping element. With no Schema elements the list stays null.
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

        /// <summary>
        /// With no XML attribute on it, this property maps to a child element whose name is the
        /// property name, HelpFileName.
        /// </summary>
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
                return this.gARTATORSectionNamesField;
            }
            set {
                this.gARTATORSectionNamesField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ApplicationSettingsSchema {

        private List<ApplicationSettingsSchemaView> viewField;

        private string nameField;

        private string libraryField;

        private string categoryField;

        /// <summary>
        /// Each View element inside a Schema becomes one item of this list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("View")]
        public List<ApplicationSettingsSchemaView> View {
            get {
                return this.viewField;
            }
            set {
                this.viewField = value;
            }
        }

        /// <summary>
        /// The property names are lowercase because XmlAttribute without a name uses the property
        /// name as the attribute name, so this reads name="..." on the element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string library {
            get {
                return this.libraryField;
            }
            set {
                this.libraryField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ApplicationSettingsSchemaView {

        private List<string> fieldNameField;

        private string nameField;

        /// <summary>
        /// The text of each FieldName element becomes one string, kept in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("FieldName")]
        public List<string> FieldName {
            get {
                return this.fieldNameField;
            }
            set {
                this.fieldNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ApplicationSettingsGARTATORSectionNames {

        private List<string> sectionNameField;

        /// <summary>
        /// The text of each SectionName element becomes one string within its group.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SectionName")]
        public List<string> SectionName {
            get {
                return this.sectionNameField;
            }
            set {
                this.sectionNameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ApplicationSettingsHelpFileName {

        private string nameField;

        /// <summary>
        /// Reads the name attribute of HelpFileName; it stays null when the attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
