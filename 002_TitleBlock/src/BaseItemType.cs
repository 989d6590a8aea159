/*
 * Base for wrappers that tie one DGN element to an applied instance of an item type, chosen by the
 * LibraryName and TypeName a subclass supplies. Both constructors resolve the element and look up
 * an existing applied instance, and IsValid reports whether one was found; Attach applies a new
 * one instead. Property reads and writes go through that instance, so they need IsValid or a prior
 * Attach. The protected helpers create libraries, item types and properties in the active file,
 * writing the library after each change.
 */
using System.Collections.Generic;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Instance;

namespace TitleBlock
{
    public abstract class BaseItemType
    {
        protected Element element;

        public abstract string LibraryName { get; set; }
        public abstract string TypeName { get; set; }

        public bool IsValid => AppliedItem != null;

        public Element Element => element;

        /// <summary>
        /// LibraryName and TypeName are read here, inside the base constructor, before the subclass
        /// constructor body runs, so they must not depend on it.
        /// </summary>
        public BaseItemType(Bentley.Interop.MicroStationDGN.Element e)
        {
            element = ElementUtility.FindElementById(e.ID64);
            AppliedItem = GetAppliedItem();
        }

        public BaseItemType(Element element)
        {
            this.element = element;
            AppliedItem = GetAppliedItem();
        }

        public void Attach()
        {
            AppliedItem = CreateAppliedItem();
        }

        private IDgnECInstance AppliedItem { get; set; }

        /// <summary>
        /// Returns the first item type in the named library whose name equals TypeName, or null
        /// when none does.
        /// </summary>
        protected ItemType GetItemType()
        {
            ItemType found = null;
            foreach (ItemType itemType in GetItemTypeLibraryByName().ItemTypes)
            {
                if (itemType.Name == TypeName)
                {
                    found = itemType;
                    break;
                }
            }
            return found;
        }

        protected IDgnECInstance CreateAppliedItem()
        {
            ItemType itemType = GetItemType();
            var host = new CustomItemHost(element, false);
            return host.ApplyCustomItem(itemType);
        }

        /// <summary>
        /// Any exception while reading is swallowed and yields null, which leaves IsValid false.
        /// </summary>
        protected IDgnECInstance GetAppliedItem()
        {
            try
            {
                var host = new CustomItemHost(element, false);
                return host.GetCustomItem(LibraryName, TypeName);
            }
            catch
            {
                return null;
            }
        }

        private ItemTypeLibrary GetItemTypeLibraryByName()
        {
            return ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile);
        }

        protected bool CreateNewLibrary()
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.Create(LibraryName, Program.ActiveDgnFile))
            {
                if (library == null)
                    return false;

                // LibraryName is reset to the name the created library carries, so later lookups
                // use that name.
                LibraryName = library.Name;
                return library.Write();
            }
        }

        protected bool CreateNewItemType()
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
            {
                ItemType itemType = library != null ? library.AddItemType(TypeName) : null;
                if (itemType != null)
                    TypeName = itemType.Name;

                // The result reports only whether the library was found and written, whether or
                // not the item type was added.
                return library != null && library.Write();
            }
        }

        /// <summary>
        /// Adds a scalar property with the given type and default value to the item type with that
        /// id. It returns the property only when the library write succeeds, otherwise null.
        /// </summary>
        protected static CustomProperty CreateNewItemTypePropertyDefinition(ItemTypeLibrary library, uint itemTypeId, string propertyName, CustomProperty.TypeKind type, object value)
        {
            ItemType itemType = library != null ? library.GetItemTypeById(itemTypeId) : null;
            if (itemType != null)
            {
                CustomProperty property = itemType.AddProperty(propertyName);
                if (property != null)
                {
                    property.Type = type;
                    property.DefaultValue = value;
                    property.IsArray = false;
                }
                if (library.Write())
                    return property;
            }
            return null;
        }

        protected void SetPropertyValue(string name, string value)
        {
            IECPropertyValue propertyValue = AppliedItem.GetPropertyValue(name);
            if (propertyValue != null)
            {
                propertyValue.StringValue = value;
                // Changes are written back on every call; a name with no property value is
                // ignored.
                AppliedItem.WriteChanges();
            }
        }

        protected string GetPropertyValue(string name)
        {
            string result = string.Empty;
            IECPropertyValue propertyValue = AppliedItem.FindPropertyValue(name, false, false, false);
            // A property that is not found gives an empty string.
            if (propertyValue != null)
                result = propertyValue.StringValue;

            return result;
        }

        protected void LogPropertyNames(IDgnECInstance ecInstance)
        {
            IECInstance instance = ecInstance;
            IEnumerator<IECPropertyValue> values = instance.GetEnumerator(true, true);
            int index = 0;
            while (values.MoveNext())
            {
                Program.Log(string.Format("property[{0}] = {1}", index, values.Current.AccessString));
                index++;
            }
        }
    }
}
