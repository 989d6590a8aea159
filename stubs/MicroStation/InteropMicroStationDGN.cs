// MicroStation stand-in: a plain replacement, written from TitleBlock's calls, of the part of the
// Bentley.Interop.MicroStationDGN (COM) API that the add-in uses. The message center writes to
// standard output, where a user of this stand-in reads MicroStation's messages.
using System;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdMessageCenterPriority
    {
        msdMessageCenterPriorityError,
        msdMessageCenterPriorityWarning,
        msdMessageCenterPriorityInfo
    }

    public enum MsdV7Action
    {
        msdV7ActionAskUser
    }

    public class MessageCenter
    {
        public void AddMessage(string message, string detailedMessage, MsdMessageCenterPriority priority, bool openAlertBox)
        {
            Console.WriteLine(priority.ToString().Replace("msdMessageCenterPriority", "") + ": " + message);
        }
    }

    public class Application
    {
        public MessageCenter MessageCenter { get; } = new MessageCenter();

        public ModelReference ActiveModelReference { get; } = new ModelReference();

        public DesignFile ActiveDesignFile { get; } = new DesignFile();

        public DesignFile OpenDesignFile(string designFileName, bool readOnly, MsdV7Action v7Action) => ActiveDesignFile;
    }

    public class ModelReference
    {
        public void Activate()
        {
        }
    }

    public class ModelReferences
    {
        public ModelReference this[string name] => new ModelReference();
    }

    public class DesignFile
    {
        public string FullName { get; } = "";

        public ModelReferences Models { get; } = new ModelReferences();
    }

    public class Element
    {
        public long ID64 { get; }
    }
}
