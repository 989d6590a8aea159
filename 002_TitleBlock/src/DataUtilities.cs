/*
 * Locates elements and EC data in the active DGN file. ElementUtility resolves a 64-bit element id
 * first in the active model and then in each attached model, returning the first hit.
 * ECDataUtilities finds a schema in a file, lists its classes, queries element instances of those
 * classes in a model, lists schema names, and opens a DGN file from disk.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.EC.Persistence.Query;

using Bentley.ECObjects.Schema;
using Bentley.ECObjects.Instance;

using Bentley.MstnPlatformNET;


namespace TitleBlock
{
    public static class ElementUtility
    {
        /// <summary>
        /// Takes the id of a COM element and returns the platform element with that id. It returns
        /// null when neither the active model nor any attachment holds it.
        /// </summary>
        internal static Element FindElement(Bentley.Interop.MicroStationDGN.Element element)
        {
            long elementId = element.ID64;
            var eid = new ElementId(ref elementId);
            var activeDgnModel = Program.ActiveDgnModel;
            var dgnElement = activeDgnModel.FindElementById(eid);
            if (dgnElement != null)
                return dgnElement;

            if (dgnElement == null)
            {
                // Otherwise try DGN attachments
                DgnAttachmentCollection attachmentCollection = activeDgnModel.GetDgnAttachments();
                // Attachments are searched in collection order, and the first model containing the
                // id wins.
                foreach (DgnAttachment attachment in attachmentCollection)
                {
                    dgnElement = attachment.GetDgnModel().FindElementById(eid);
                    if (dgnElement != null)
                        return dgnElement;
                }
            }
            return null;
        }
        /// <summary>
        /// Same search as FindElement but from a raw id. The loop stops at the first attached model
        /// that has the element, and null means none did.
        /// </summary>
        public static Element FindElementById(long id)
        {
            Element element = null;
            var eid = new ElementId(ref id);
            //Attempt to find element in active model
            element = Program.ActiveDgnModel.FindElementById(eid);
            if (element == null)
            {
                //Did not find element, attempt to seacrch for element in DGN Attachments
                DgnAttachmentCollection attachmentCollection = Program.ActiveDgnModel.GetDgnAttachments();
                foreach (DgnAttachment attachment in attachmentCollection)
                {
                    element = attachment.GetDgnModel().FindElementById(eid);
                    if (element != null)
                        break;
                }
            }
            return element;
        }

    }
    public static class ECDataUtilities
    {
        public static void DumpTagsUsingEC()
        {
            string[] classesName = { "TagElement" };
        }
        public static void DumpSchemaNames()
        {
            foreach (string name in DgnECManager.Manager.DiscoverSchemas(Session.Instance.GetActiveDgnFile(),
                      ReferencedModelScopeOption.AllPersistent,
                      true))
            {
                // Each discovered schema name is sent to both the log and the message center,
                // prefixed with "schema = ".
                string msg = "schema = " + name;
                Program.Log(msg);
                Active.InfoMessage(msg);
            }
        }
        /// <summary>
        /// Looks the schema up by name in the given file, or in the active file when none is
        /// passed. The manager's result, which may be null, is returned unchanged, using
        /// LatestCompatible matching.
        /// </summary>
        public static IECSchema GetSchema(string schemaname, DgnFile dgnFile = null)
        {
            // Specify that we want to operate on all schemas in the control schema folder in the current dgn.            
            var scopeOptions = new FindInstancesScopeOption(DgnECHostType.All, true);

            FindInstancesScope scope;

            if (dgnFile == null)
            {
                scope = FindInstancesScope.CreateScope(Program.ActiveDgnFile, scopeOptions);
            }
            else
            {
                scope = FindInstancesScope.CreateScope(dgnFile, scopeOptions);
            }
            return DgnECManager.Manager.LocateSchemaInScope(scope, schemaname, 1, 0, SchemaMatchType.LatestCompatible);
        }

        //get schema, and all classesName
        public static IECClass[] GetSearchClasses(string schemaname, DgnFile dgnFile = null)
        {
            List<IECClass> classes = new List<IECClass>();
            var schema = GetSchema(schemaname, dgnFile);
            // A missing schema gives an empty array rather than null, so callers can iterate the
            // result directly.
            if (schema == null)
                return classes.ToArray();

            var eclasses = schema.GetClasses();
            foreach (var c in eclasses)
            {
                classes.Add(c);
            }

            return classes.ToArray();
        }
        /// <summary>
        /// Builds one query over all the given classes, selecting every property, scoped to
        /// element-hosted instances in modelref.
        /// </summary>
        public static IQueryable<IDgnECInstance> GetInstances(IECClass[] classes, DgnModelRef modelref)
        {

            try
            {
                ECQuery query = new ECQuery(classes);
                query.SelectClause.SelectAllProperties = true; // when true include the Type & Description Props            
                                                               // Specify the scope in which the ECInstances are desired
                var scopeOptions = new FindInstancesScopeOption(DgnECHostType.Element, true);
                // Specify what to look for the given scope(s)
                FindInstancesScope searchScope = FindInstancesScope.CreateScope(modelref, scopeOptions);

                // Execute the query
                // Return a collection of ECInstances
                DgnECInstanceCollection collection = DgnECManager.Manager.FindInstances(searchScope, query);

                // Query was executed         
                if (collection != null)
                {
                    return collection.AsQueryable();
                }
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }

            // Null is returned when the manager gives no collection or when the query throws; the
            // exception is logged first.
            return null;
        }
        /// <summary>
        /// Creates a document for a local path, opens it in the given mode (read-only by default)
        /// and loads it before returning the file.
        /// </summary>
        public static DgnFile OpenDgnFile(string filename, DgnFileOpenMode fileMode = DgnFileOpenMode.ReadOnly)
        {
            DgnDocument doc = DgnDocument.CreateForLocalFile(filename);
            DgnFile df = DgnFile.Create(doc, fileMode).DgnFile;
            Bentley.DgnPlatformNET.StatusInt loadStatus;
            df.LoadDgnFile(out loadStatus);
            return df;
        }
    }
}
