/*
 * Wraps the native functions exposed by PwFunctions in a static facade that works with managed
 * types. For string inputs, methods generally copy each string into an unmanaged UTF-16 buffer,
 * make the native call, then free the buffer. Returned string pointers are read back as UTF-16.
 * Native handles for document arrays, monikers, string arrays and GUIDs come back as IntPtr
 * values, which callers pass into the accessor and free methods here. Composite methods chain
 * these steps, for example documents to monikers to a string array, read item by item, then freed;
 * the nested Guid class groups the GUID-keyed calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace pwbridge.net
{
    public static class PwBridge
    {
        /// <summary>
        /// Each read of these properties calls into the native layer again; nothing is cached.
        /// </summary>
        private static int IdOk { get => PwFunctions.IdOk(); }
        private static int IdAbort { get => PwFunctions.IdAbort(); }
        private static int IdCancel { get => PwFunctions.IdCancel(); }
        /// <summary>
        /// Managed view of a dialog result; GetDialogReturnCodeFromInt fixes which native integers
        /// map to which member.
        /// </summary>
        public enum DialogReturnCode
        {
            Unknown = 0,
            Success = 1,
            Cancel = 2,
            Abort = 3
        };

        /// <summary>
        /// The mapping is a fixed table rather than a lookup of IdOk and the other properties: 1
        /// gives Success, 2 Cancel and 3 Abort. Any other value, including 0 or a negative, falls
        /// to Unknown; for example, 2 becomes Cancel.
        /// </summary>
        private static DialogReturnCode GetDialogReturnCodeFromInt(int returnCode)
        {
            switch (returnCode)
            {
                case 1:
                    return DialogReturnCode.Success;
                case 2:
                    return DialogReturnCode.Cancel;
                case 3:
                    return DialogReturnCode.Abort;
                default:
                    return DialogReturnCode.Unknown;
            }
        }

        /// <summary>
        /// The three strings are copied to unmanaged memory only for the duration of PWCreateInput.
        /// docId starts at -1, so a caller gets -1 back whenever the native call leaves it
        /// unwritten; the native call's own return value is not consulted.
        /// </summary>
        public static int CreateNewDocument(int projectId, string sourceFile, string documentName, string description)
        {
            IntPtr sf = Marshal.StringToHGlobalUni(sourceFile);
            IntPtr docName = Marshal.StringToHGlobalUni(documentName);
            IntPtr desc = Marshal.StringToHGlobalUni(description);
            int docId = -1;
            PwFunctions.PWCreateInput(ref docId, projectId, sf, docName, desc);
            Marshal.FreeHGlobal(sf);
            Marshal.FreeHGlobal(docName);
            Marshal.FreeHGlobal(desc);
            return docId;
        }

        /// <summary>
        /// PWInitialize(0) must succeed before the integrated class name is set. On failure the
        /// method returns false and neither the class name nor the login dialog is touched. With
        /// showLoginDialog set, the result is the login dialog's result; otherwise a successful
        /// initialisation alone returns true.
        /// </summary>
        public static bool InitPWSupport(String className, bool showLoginDialog = false)
        {
            if (PwFunctions.PWInitialize(0))
            {
                IntPtr classNameP = Marshal.StringToHGlobalUni(className);
                PwFunctions.PWSetIntegratedAppClassName(classNameP);
                Marshal.FreeHGlobal(classNameP);

                if (showLoginDialog)
                    return PwFunctions.PWLoginDlg();
                return true;
            }
            return false;
        }

        public static String ErrorMessage()
        {
            // Produces "[id]\nmessage\ndetail\n" from the last native error; the message and
            // detail pointers are read as UTF-16 and are not released here.
            String msg = String.Format("[{0}]\n{1}\n{2}\n", PwFunctions.PWGetLastErrorId(), Marshal.PtrToStringUni(PwFunctions.PWGetLastErrorMessage()), Marshal.PtrToStringUni(PwFunctions.PWGetLastErrorDetail()));
            return msg;
        }

        /// <summary>
        /// Both overloads pass the ids by reference, so the native call may write to them; this one
        /// adds an application id to the lookup.
        /// </summary>
        public static String DocumentFileName(ref int projectId, ref int documentId, int applicationId)
        {
            String fileName = Marshal.PtrToStringUni(PwFunctions.PWDocumentFileName2(ref projectId, ref documentId, applicationId));
            return fileName;
        }
        public static String DocumentFileName(ref int projectId, ref int documentId)
        {
            String fileName = Marshal.PtrToStringUni(PwFunctions.PWDocumentFileName(ref projectId, ref documentId));
            return fileName;
        }

        public static bool ModifyDocument(int ProjectId, int DocumentId, String NewFileName, String NewName, String NewDesc)
        {
            return PwFunctions.PWModifyDocument(ProjectId, DocumentId, NewFileName, NewName, NewDesc);
        }
        /// <summary>
        /// Each GetApplicationIdFor method follows the same pattern. A native lookup result of 0 is
        /// taken as "not registered", and PWCreateApplication is then asked to register the given
        /// label, writing the new id into the same variable. The create call's return is not
        /// checked, so 0 can still come back. This method registers the label "xml".
        /// </summary>
        public static int GetApplicationIdForBRPEFiles()
        {
            int appIdXml = PwFunctions.PWGetApplicationIdForBRPEFiles();
            if (appIdXml == 0)
                PwFunctions.PWCreateApplication(ref appIdXml, "xml");

            return appIdXml;
        }

        /// <summary>
        /// Same lookup-or-register pattern, with the label "ibnt".
        /// </summary>
        public static int GetApplicationIdForIBNTFiles()
        {
            int appIdIbnt = PwFunctions.PWGetApplicationIdForIBNTFiles();
            if (appIdIbnt == 0)
                PwFunctions.PWCreateApplication(ref appIdIbnt, "ibnt");

            return appIdIbnt;
        }
        /// <summary>
        /// Same lookup-or-register pattern, with the label "ebnt".
        /// </summary>
        public static int GetApplicationIdForEBNTFiles()
        {
            int appIdEbnt = PwFunctions.PWGetApplicationIdForEBNTFiles();
            if (appIdEbnt == 0)
                PwFunctions.PWCreateApplication(ref appIdEbnt, "ebnt");

            return appIdEbnt;
        }

        /// <summary>
        /// Same lookup-or-register pattern, with the label "deck".
        /// </summary>
        public static int GetApplicationIdForDECKFiles()
        {
            int appIdDeck = PwFunctions.PWGetApplicationIdForDECKFiles();
            if (appIdDeck == 0)
                PwFunctions.PWCreateApplication(ref appIdDeck, "deck");

            return appIdDeck;
        }

        /// <summary>
        /// Same lookup-or-register pattern; note that the label registered here is "out".
        /// </summary>
        public static int GetApplicationIdForDeedFiles()
        {
            int appIdOut = PwFunctions.PWGetApplicationIdForDeedFiles();
            if (appIdOut == 0)
                PwFunctions.PWCreateApplication(ref appIdOut,  "out");

            return appIdOut;
        }

        /// <summary>
        /// Same lookup-or-register pattern; the label registered here is "inp".
        /// </summary>
        public static int GetApplicationIdForNOTEFiles()
        {
            int appIdInp = PwFunctions.PWGetApplicationIdForNOTEFiles();
            if (appIdInp == 0)
                PwFunctions.PWCreateApplication(ref appIdInp, "inp");

            return appIdInp;
        }

        /// <summary>
        /// Resolves the project id from its name path first, then delegates to DocumentExistsByName
        /// with that id. The path buffer is freed before the second call because only the id is
        /// needed.
        /// </summary>
        public static bool DocumentExists(String projectNamePath, String name)
        {
            IntPtr namePath = Marshal.StringToHGlobalUni(projectNamePath);
            int projectId = PwFunctions.PWGetProjectIdByNamePath(namePath);
            Marshal.FreeHGlobal(namePath);

            return DocumentExistsByName(projectId, name);
        }

        public static bool DocumentExistsByFileName(int projectId, String fileName)
        {
            IntPtr fileNameP = Marshal.StringToHGlobalUni(fileName);
            // Only a native result of exactly 1 counts as true; 0, negatives and any other value
            // give false.
            bool result = (1 == PwFunctions.PWDocumentExistsByFileName(projectId, fileNameP));
            Marshal.FreeHGlobal(fileNameP);
            return result;
        }

        public static bool DocumentExistsByName(int projectId, string name)
        {
            IntPtr docNameP = Marshal.StringToHGlobalUni(name);
            // Same rule as DocumentExistsByFileName: only a native 1 is true.
            bool result = (1 == PwFunctions.PWDocumentExistsByName(projectId, docNameP));
            Marshal.FreeHGlobal(docNameP);
            return result;
        }

        public static int FreeDocument(Int32 projectId, Int32 documentId)
        {
            return PwFunctions.PWFreeDocument(projectId, documentId);
        }

        public static int FreeDocuments(IntPtr Documents, Int32 DocumentCount)
        {
            return PwFunctions.PWFreeDocuments(Documents, DocumentCount);
        }

        public static bool RefreshDocumentServerCopy(Int32 ProjectId, Int32 DocumentId)
        {
            return PwFunctions.PWRefreshDocumentServerCopy(ProjectId, DocumentId);
        }

        /// <summary>
        /// The AccessArray methods index into a native array handle. Index is forwarded without a
        /// range check, so the caller must keep it below the count the native call reported.
        /// </summary>
        public static int AccessArrayDocumentId(IntPtr Documents, Int32 Index)
        {
            return PwFunctions.PWAccessArrayDocumentId(Documents, Index);
        }

        public static int AccessArrayProjectId(IntPtr Documents, Int32 Index)
        {
            return PwFunctions.PWAccessArrayProjectId(Documents, Index);
        }

        public static bool AccessArrayString(IntPtr Strings, Int32 Index, ref IntPtr StringResult)
        {
            return PwFunctions.PWAccessArrayString(Strings, Index, ref StringResult);
        }

        public static bool AccessArrayAADOC_ITEM(IntPtr Documents, Int32 Index, ref IntPtr ItemResult)
        {
            return PwFunctions.PWAccessArrayAADOC_ITEM(Documents, Index, ref ItemResult);
        }

        /// <summary>
        /// ItemResult receives a newly allocated native item, which FreeAADOC_Item releases.
        /// </summary>
        public static void AllocateAADOC_Item(Int32 DocId, Int32 ProjId, ref IntPtr ItemResult)
        {
            PwFunctions.PWAllocateAADOC_Item(DocId, ProjId, ref ItemResult);
        }

        public static void FreeAADOC_Item(IntPtr AadocItemP)
        {
            PwFunctions.PWFreeAADOC_Item(AadocItemP);
        }

        public static int GetDocumentIdFromAADOC_Item(IntPtr Item)
        {
            return PwFunctions.PWGetDocumentIdFromAADOC_Item(Item);
        }

        public static int GetProjectIdFromAADOC_Item(IntPtr Item)
        {
            return PwFunctions.PWGetProjectIdFromAADOC_Item(Item);
        }

        public static bool GetDocumentIdsByGUID(IntPtr pDocGuid, ref Int32 DocIdResult, ref Int32 ProjIdResult)
        {
            return PwFunctions.PWGetDocumentIdsByGUID(pDocGuid, ref DocIdResult, ref ProjIdResult);
        }
        public static bool GetProjectIdByGUID(IntPtr pProjGuid, ref Int32 ProjIdResult)
        {
            return PwFunctions.PWGetProjectIdByGUID(pProjGuid, ref ProjIdResult);
        }

        public static bool GetProjectGUIDFromMoniker(IntPtr moniker, ref IntPtr ProjGuidResult)
        {
            return PwFunctions.PWGetProjectGUIDFromMoniker(moniker, ref ProjGuidResult);
        }

        public static bool TryGetProjectIdByNamePath(String path, ref int projIdResult)
        {
            return PwFunctions.PWTryGetProjectIdByNamePath(path, ref projIdResult);
        }

        public static bool AccessArrayMoniker(IntPtr Monikers, Int32 Index, ref IntPtr MonikerResult)
        {
            return PwFunctions.PWAccessArrayMoniker(Monikers, Index, ref MonikerResult);
        }

        public static bool FreeArrayStrings(IntPtr Strings)
        {
            return PwFunctions.PWFreeArrayStrings(Strings);
        }

        public static bool GetDocumentMonikers(IntPtr Documents, Int32 DocumentCount, ref IntPtr MonikerResults)
        {
            return PwFunctions.PWGetDocumentMonikers(Documents, DocumentCount, ref MonikerResults);
        }

        public static bool GetDocumentMoniker(IntPtr Document, ref IntPtr MonikerResult)
        {
            return PwFunctions.PWGetDocumentMoniker(Document, ref MonikerResult);
        }

        public static bool MonikersToStrings(ref IntPtr Monikers, Int32 MonikerCount, ref IntPtr StringsResult)
        {
            return PwFunctions.PWMonikersToStrings(ref Monikers, MonikerCount, ref StringsResult);
        }

        public static bool MonikerToString(IntPtr Moniker, ref IntPtr StringResult)
        {
            return PwFunctions.PWMonikerToString(Moniker, ref StringResult);
        }

        public static void FreeString(IntPtr String)
        {
            PwFunctions.PWFreeString(String);
        }

        public static bool StringsToMonikers(IntPtr Strings, Int32 StringCount, ref IntPtr MonikersResult)
        {
            return PwFunctions.PWStringsToMonikers(Strings, StringCount, ref MonikersResult);
        }

        /// <summary>
        /// The count comes from the array's length, so a null array throws before any native call
        /// is made.
        /// </summary>
        public static bool StringsToMonikers(string[] Strings, ref IntPtr MonikersResult)
        {
            return PwFunctions.PWStringsToMonikers(Strings, Strings.Length, ref MonikersResult);
        }

        public static bool StringsToMonikers(List<string> Strings, ref IntPtr MonikersResult)
        {
            // Copies the list to an array and reuses the array overload, so the count always
            // matches the list's size.
            return StringsToMonikers(Strings.ToArray(), ref MonikersResult);
        }

        /// <summary>
        /// The method assigns uriList before any step that can fail, so callers always get a list,
        /// which is empty when the method returns false. First it obtains a moniker array, then a
        /// string array from it. Each string is copied into a managed string before
        /// FreeArrayStrings releases the native array. The loop trusts DocumentCount as the length
        /// of that array.
        /// </summary>
        public static bool GetURIsFromDocuments(IntPtr Documents, Int32 DocumentCount, out List<String> uriList)
        {
            uriList = new List<String>();
            IntPtr strings = new IntPtr();
            IntPtr monikers = new IntPtr();
            if (!GetDocumentMonikers(Documents, DocumentCount, ref monikers))
                return false;
            if (!MonikersToStrings(ref monikers, DocumentCount, ref strings))
            {
                return false;
            }
            for (int i = 0; i < DocumentCount; i++)
            {
                IntPtr stringPtr = new IntPtr();
                AccessArrayString(strings, i, ref stringPtr);
                String uri = Marshal.PtrToStringUni(stringPtr);
                uriList.Add(uri);
            }
            FreeArrayStrings(strings);
            return true;
        }

        /// <summary>
        /// Uri is set to empty first, so both early false returns leave it empty. The native string
        /// is copied before FreeString releases it; reversing those two steps would read freed
        /// memory.
        /// </summary>
        public static bool GetURIFromDocument(IntPtr Document, out String Uri)
        {
            Uri = String.Empty;
            IntPtr moniker = new IntPtr();

            if (!GetDocumentMoniker(Document, ref moniker))
                return false;

            IntPtr uriPtr = new IntPtr();

            if (!MonikerToString(moniker, ref uriPtr))
                return false;

            Uri = Marshal.PtrToStringUni(uriPtr);
            FreeString(uriPtr);
            return true;
        }

        /// <summary>
        /// This is a two-step check. PWIsDocCheckedOut must report true before the current-user
        /// check runs. That check counts only when it returns exactly 1 and writes a nonzero flag.
        /// For example, a document checked out by another user yields a flag of 0 and the method
        /// returns false.
        /// </summary>
        public static bool IsDocumentCheckedOutToMe(Int32 ProjectId, Int32 DocumentId)
        {
            bool cout = PwFunctions.PWIsDocCheckedOut(ProjectId, DocumentId);
            if (cout)
            {
                int isCheckedOut = -1;
                if (1 == PwFunctions.PWIsDocCheckedOutToMe(ref isCheckedOut, ProjectId, DocumentId))
                {
                    if (isCheckedOut != 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same gate as IsDocumentCheckedOutToMe. PWDocumentCheckIn runs only for a
        /// document checked out to the current user; in every other case the method returns false
        /// without attempting a check-in.
        /// </summary>
        public static bool DocumentCheckIn(Int32 projectId, Int32 documentId)
        {
            bool cout = PwFunctions.PWIsDocCheckedOut(projectId, documentId);
            if (cout)
            {
                int isCheckedOut = -1;
                if (1 == PwFunctions.PWIsDocCheckedOutToMe(ref isCheckedOut, projectId, documentId))
                {
                    if (isCheckedOut != 0)
                        return PwFunctions.PWDocumentCheckIn(projectId, documentId);
                }
            }

            return false;
        }

        public static int SelectProjectId(int projectId)
        {
            return PwFunctions.PWSelectProjectID(projectId);
        }

        /// <summary>
        /// The StringBuilder is handed straight to the native call as its working-directory buffer;
        /// the same applies to DocumentCheckOut.
        /// </summary>
        public static bool DocumentCopyOut(ref StringBuilder workingDirectory, Int32 projectId, Int32 documentId)
        {
            return PwFunctions.PWDocumentCopyOut(workingDirectory, projectId, documentId);
        }


        public static bool DocumentCheckOut(ref StringBuilder workingDirectory, Int32 projectId, Int32 documentId)
        {
            return PwFunctions.PWDocumentCheckOut(workingDirectory, projectId, documentId);
        }

        /// <summary>
        /// size is forwarded as given, so it must not exceed path's capacity.
        /// </summary>
        public static bool GetProjectPath(Int32 id, StringBuilder path, Int32 size)
        {
            return PwFunctions.PWGetProjectPath(id, path, size);
        }

        public static int GetProjectIdByNamePath(string project)
        {
            IntPtr namePath = Marshal.StringToHGlobalUni(project);
            int id = PwFunctions.PWGetProjectIdByNamePath(namePath);
            Marshal.FreeHGlobal(namePath);

            return id;
        }

        public static int GetDocumentIdByName(int projectId, string name)
        {
            IntPtr docName = Marshal.StringToHGlobalUni(name);
            int docId = PwFunctions.PWGetDocumentIdByName(projectId, docName);
            Marshal.FreeHGlobal(docName);
            return docId;
        }

        public static bool OpenDocument(int projectId, int documentId)
        {
            return PwFunctions.PWOpenDocument(projectId, documentId);
        }

        /// <summary>
        /// When the document already exists, the user is asked to confirm an overwrite. Answering
        /// No returns false and leaves projectId and documentId as they were. Answering Yes
        /// resolves both ids from the name path and name and frees the existing document before
        /// PWCreateDocument runs. When no document exists, creation proceeds directly with the ids
        /// the caller passed in.
        /// </summary>
        public static bool CreateDocument(string file, string projectNamePath, string name, ref int projectId, ref int documentId)
        {
            if (DocumentExists(projectNamePath, name))
            {
                var result = MessageBox.Show(
                    String.Format("The document {0} already exists in the project {1}.  Overwrite?", name, projectNamePath),
                    "Document exists",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result == DialogResult.No)
                    return false;

                projectId = GetProjectIdByNamePath(projectNamePath);
                documentId = GetDocumentIdByName(projectId, name);
                FreeDocument(projectId, documentId);
            }
            return PwFunctions.PWCreateDocument(file, projectNamePath, name, ref projectId, ref documentId);
        }

        public static int SelectDocuments(int projectId)
        {
            return PwFunctions.PWSelectDocuments(projectId);
        }

        public static int SelectDocumentsWithDialog(int projectId, ref int selectedCount, ref IntPtr docItemArray)
        {
            return PwFunctions.PWSelectDocumentsDlg(IntPtr.Zero, projectId, ref selectedCount, ref docItemArray);
        }

        /// <summary>
        /// Results are appended to the caller's list, which is never cleared. A failed dialog or
        /// zero selections returns false and adds nothing. Each selected string is copied before
        /// FreeArrayStrings releases the native array.
        /// </summary>
        public static bool SelectDocumentsWithDialog(List<String> strings)
        {
            int docCount = 0;
            IntPtr docArray = IntPtr.Zero;
            bool result = PwFunctions.PWSelectDocumentsDialog(ref docCount, ref docArray);
            if (!result || docCount == 0)
                return false;

            for (int i = 0; i < docCount; i++)
            {
                IntPtr strPtr = new IntPtr();
                AccessArrayString(docArray, i, ref strPtr);
                String str = Marshal.PtrToStringUni(strPtr);
                strings.Add(str);
            }
            FreeArrayStrings(docArray);
            return true;
        }

        public static bool SelectDocumentWithDialog(Int32 ProjectID, ref Int32 DocIdResult, ref Int32 ProjIdResult)
        {
            return PwFunctions.PWSelectDocumentDlg(IntPtr.Zero, ProjectID, ref DocIdResult, ref ProjIdResult);
        }

        public static string DocumentFileNameAtIndex(int projectId, int documentIndex)
        {
            String filename = Marshal.PtrToStringUni(PwFunctions.PWDocumentFileNameAtIndex(projectId, documentIndex));
            return filename;
        }

        public static int DocumentIdFromIndex(int documentIndex)
        {
            return PwFunctions.PWDocumentIDFromIndex(documentIndex);
        }

        /// <summary>
        /// The name is passed as a pointer by reference, so the string read back afterwards is
        /// whatever the pointer holds once the dialog returns.
        /// </summary>
        public static int SaveAsDocumentWithDialog(ref string fileName, ref int projectId, ref int documentId)
        {
            IntPtr file = Marshal.StringToHGlobalUni(fileName);
            int result = PwFunctions.PWSaveAsDocumentWithDialog(ref file, ref projectId, ref documentId);
            fileName = Marshal.PtrToStringUni(file);
            Marshal.FreeHGlobal(file);
            return result;
        }

        public static int CreateDocumentWithDialog(ref string fileName, ref int projectId, ref int documentId)
        {
            // The capacity is raised to at least 256. For example, a 10-character name gets a
            // 256-character buffer, while a builder that already holds 300 keeps 300.
            StringBuilder builder = new StringBuilder(fileName);
            if (builder.Capacity < 256)
                builder.EnsureCapacity(256);
            // The native call is told the capacity reserved above, so it can write back a chosen
            // path longer than the name passed in.
            int result = PwFunctions.PWCreateDocumentWithDialogV2(builder, builder.Capacity, ref projectId, ref documentId);
            fileName = builder.ToString();
            return result;

        }

        /// <summary>
        /// Works like CreateDocumentWithDialog, but the caller's builder is used directly, so the
        /// chosen path appears in it in place. The native integer is mapped through
        /// GetDialogReturnCodeFromInt.
        /// </summary>
        public static DialogReturnCode CreateDocumentWithDialogV2(ref StringBuilder fileNameInOut, ref int projectId, ref int documentId)
        {
            if (fileNameInOut.Capacity < 256)
                fileNameInOut.EnsureCapacity(256);
            int result = PwFunctions.PWCreateDocumentWithDialogV2(fileNameInOut, fileNameInOut.Capacity, ref projectId, ref documentId);
            return GetDialogReturnCodeFromInt(result);

        }

        /// <summary>
        /// The target file name lives in unmanaged memory only for the duration of the copy call.
        /// </summary>
        public static int CopyDocument(int srcProjectId, int srcDocumentId, int targetProjectId, string fileName)
        {
            IntPtr fp = Marshal.StringToHGlobalUni(fileName);
            int result = PwFunctions.PWCopyDocument(srcProjectId, srcDocumentId, targetProjectId, fp);
            Marshal.FreeHGlobal(fp);
            return result;

        }

        public static string ProjectNameAtIndex(int projectId)
        {
            IntPtr namePtr = PwFunctions.PWProjectNameAtIndex(projectId);
            String name = Marshal.PtrToStringUni(namePtr);
            return name;
        }

        /// <summary>
        /// The builder's current capacity is passed as the buffer size, so the caller must size it
        /// before calling.
        /// </summary>
        public static bool GetWorkingDirectory(ref StringBuilder StringResult)
        {
            return PwFunctions.PWGetWorkingDirectory(StringResult, StringResult.Capacity);
        }

        public static long GetCurrentUserId()
        {
            return PwFunctions.PWGetCurrentUserId();
        }

        /// <summary>
        /// Inside PwBridge, the simple name Guid refers to this nested class rather than
        /// System.Guid. The GUID values here travel as IntPtr handles.
        /// </summary>
        public static class Guid
        {
            public static bool GetDocumentGuidFromMoniker(IntPtr Moniker, ref IntPtr GuidResult)
            {
                return PwFunctions.PWGUIDGetDocumentGuidFromMoniker(Moniker, ref GuidResult);
            }

            public static bool DocumentCheckOut(IntPtr DocGuid, String WorkingDir, ref System.Text.StringBuilder LocalDocResult)
            {
                // Guarantees a buffer of at least 256 characters for the local path of the
                // checked-out document.
                if (LocalDocResult.Capacity < 256)
                    LocalDocResult.EnsureCapacity(256);

                // An empty or whitespace-only working directory is sent as null rather than as the
                // string itself.
                return PwFunctions.PWGUIDDocumentCheckOut(DocGuid, String.IsNullOrWhiteSpace(WorkingDir) ? null : WorkingDir, LocalDocResult, LocalDocResult.Capacity);
            }

            public static bool FreeDocument(IntPtr DocGuid, Int64 UserId)
            {
                return PwFunctions.PWGUIDFreeDocument(DocGuid, UserId);
            }

            public static bool GetDocumentGUIDByIds(Int32 DocId, Int32 ProjId, ref IntPtr GuidResult)
            {
                return PwFunctions.PWGUIDGetDocumentGUIDByIds(DocId, ProjId, ref GuidResult);
            }

            /// <summary>
            /// Releases a GUID handle such as one returned by GetDocumentGUIDByIds.
            /// </summary>
            public static void FreeGUID(IntPtr Guid)
            {
                PwFunctions.PWGUIDFreeGUID(Guid);
            }


        }
    }
}
