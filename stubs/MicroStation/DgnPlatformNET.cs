// MicroStation stand-in: a plain replacement, written from TitleBlock's calls, of the part of the
// Bentley.DgnPlatformNET API (files, models, elements, EC instances, item types) that the add-in
// uses. No DGN is read or written: lookups find nothing and changes are no-ops.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.EC.Persistence.Query;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt
    {
        Success = 0,
        Error = 0x8000
    }

    public enum DgnModelStatus
    {
        Success = 0
    }

    public enum DgnFileOpenMode
    {
        ReadOnly,
        ReadWrite,
        PreferablyReadWrite
    }

    public enum DgnSaveReason
    {
        None
    }

    public enum DgnModelType
    {
        Normal,
        Sheet
    }

    public struct ModelId
    {
    }

    public struct ElementId
    {
        private readonly long value;

        public ElementId(ref long id)
        {
            value = id;
        }

        public override string ToString() => value.ToString();
    }

    public class DgnDocument
    {
        public static DgnDocument CreateForLocalFile(string fileName) => new DgnDocument();
    }

    public class DgnFileOwner
    {
        public DgnFile DgnFile { get; } = new DgnFile();
    }

    public class ModelIndexItem
    {
        public string Name { get; } = "";
    }

    public class DgnFile
    {
        public static DgnFileOwner Create(DgnDocument document, DgnFileOpenMode openMode) => new DgnFileOwner();

        /// <summary>
        /// Reports Success without opening anything, so a caller that checks this status goes on as
        /// if the file were open for writing, whereas MicroStation loads the file and reports
        /// whether it could be opened for writing.
        /// </summary>
        public void LoadDgnFile(out StatusInt openForWriteStatus)
        {
            openForWriteStatus = StatusInt.Success;
        }

        public IEnumerable<ModelIndexItem> GetModelIndexCollection() => Enumerable.Empty<ModelIndexItem>();

        public ModelId FindModelIdByName(string name) => new ModelId();

        /// <summary>
        /// Always gives Error and null here, so a caller always takes its failure path, whereas
        /// MicroStation returns the root model when the id names one.
        /// </summary>
        public DgnModel LoadRootModelById(out StatusInt status, ModelId modelId)
        {
            status = StatusInt.Error;
            return null;
        }

        public void ClearAbandonChangesFlag()
        {
        }

        public StatusInt ProcessChanges(DgnSaveReason reason) => StatusInt.Success;

        public void Release()
        {
        }
    }

    public class DgnModelRef
    {
        public ModelInfo GetModelInfo() => null;
    }

    public class DgnModel : DgnModelRef
    {
        public string ModelName { get; } = "";

        public Element FindElementById(ElementId id) => null;

        public DgnAttachmentCollection GetDgnAttachments() => new DgnAttachmentCollection();

        public DgnModelStatus SetModelInfo(ModelInfo modelInfo) => DgnModelStatus.Success;
    }

    public class DgnAttachment
    {
        public DgnModel GetDgnModel() => null;
    }

    public class DgnAttachmentCollection : List<DgnAttachment>
    {
    }

    public class ModelInfo
    {
        public string Description { get; set; } = "";
        public string DefaultRefLogical { get; set; } = "";
        public DgnModelType ModelType { get; } = DgnModelType.Normal;

        public SheetDefinition GetSheetDefinition() => null;
    }

    public class SheetDefinition
    {
        public string SheetName { get; set; } = "";
        public uint SheetNumber { get; set; }
    }

    public class CustomProperty
    {
        public enum TypeKind
        {
            String,
            Integer,
            Double,
            Boolean,
            DateTime
        }

        public TypeKind Type { get; set; }
        public object DefaultValue { get; set; }
        public bool IsArray { get; set; }
    }

    public class ItemType
    {
        public string Name { get; } = "";

        public CustomProperty AddProperty(string name) => null;
    }

    public class ItemTypeLibrary : IDisposable
    {
        public string Name { get; } = "";

        public IEnumerable<ItemType> ItemTypes => Enumerable.Empty<ItemType>();

        public static ItemTypeLibrary FindByName(string name, DgnFile dgnFile) => null;

        public static ItemTypeLibrary Create(string name, DgnFile dgnFile) => null;

        public ItemType AddItemType(string name) => null;

        public ItemType GetItemTypeById(uint id) => null;

        /// <summary>
        /// Returns false on every call, whereas MicroStation writes the library into the file and
        /// returns true when that succeeds.
        /// </summary>
        public bool Write() => false;

        public void Dispose()
        {
        }
    }

    public class CustomItemHost
    {
        public CustomItemHost(Element element, bool allowHostWriteRequest)
        {
        }

        public IDgnECInstance GetCustomItem(string libraryName, string itemTypeName) => null;

        public IDgnECInstance ApplyCustomItem(ItemType itemType) => null;
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public class Element
    {
        public ElementId ElementId { get; }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public interface IDgnECInstance : IECInstance
    {
        Element Element { get; }

        void WriteChanges();
    }

    public class DgnECInstanceCollection : List<IDgnECInstance>
    {
    }

    public enum DgnECHostType
    {
        All,
        Element
    }

    public enum ReferencedModelScopeOption
    {
        AllPersistent
    }

    public class FindInstancesScopeOption
    {
        public FindInstancesScopeOption(DgnECHostType hostType, bool includeReferences)
        {
        }
    }

    public class FindInstancesScope
    {
        public static FindInstancesScope CreateScope(DgnFile dgnFile, FindInstancesScopeOption options) => new FindInstancesScope();

        public static FindInstancesScope CreateScope(DgnModelRef modelRef, FindInstancesScopeOption options) => new FindInstancesScope();
    }

    public class DgnECManager
    {
        public static DgnECManager Manager { get; } = new DgnECManager();

        public IEnumerable<string> DiscoverSchemas(DgnFile dgnFile, ReferencedModelScopeOption scope, bool includeCurrent) => Enumerable.Empty<string>();

        public IECSchema LocateSchemaInScope(FindInstancesScope scope, string schemaName, int majorVersion, int minorVersion, SchemaMatchType matchType) => null;

        public DgnECInstanceCollection FindInstances(FindInstancesScope scope, ECQuery query) => new DgnECInstanceCollection();
    }
}
