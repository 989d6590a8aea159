/*
 * Declares the managed entry points into the native pwbridge.dll, plus one into StringLib.dll,
 * through platform invoke. Callers use them for login, folder and document lookup, dialogs,
 * check-out and check-in, monikers and GUIDs. Every pwbridge.dll import uses CharSet.Unicode, so
 * managed string and StringBuilder arguments cross as UTF-16. Many strings, arrays, items and
 * GUIDs cross as raw IntPtr values instead. For those, the caller creates, reads and releases the
 * native memory itself. Results written back by the native side arrive through ref int, ref IntPtr
 * or StringBuilder parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace pwbridge.net
{
    /// <summary>
    /// The class has no access modifier, so it is internal. Only code in this assembly can call
    /// these imports, and the members marked public further down are still limited to the assembly.
    /// </summary>
    static class PwFunctions
    {
        /// <summary>
        /// IdOk, IdAbort and IdCancel take no arguments and return an int from the native library.
        /// Their values are only known at run time, not as compile-time constants.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int IdOk();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int IdAbort();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int IdCancel();

        /// <summary>
        /// A bool return with no MarshalAs is marshaled as a 4-byte Win32 BOOL. Any nonzero value
        /// the native side returns becomes true.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWLoginDlg();

        /// <summary>
        /// The return is IntPtr rather than string, so the marshaller does not try to free the
        /// native text. The caller turns it into a string itself, and Marshal.PtrToStringUni on
        /// IntPtr.Zero yields null rather than throwing.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWLocation();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWLocationFileName();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWSelectLocation(int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWCountDocuments(int ProjectId);

        /// <summary>
        /// The file name passes by ref as a raw pointer, so the native side can write a different
        /// pointer back. The caller must keep track of whatever buffer it passed in, since that
        /// value may be overwritten.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWSaveAsDocumentWithDialog(ref IntPtr filename, ref int ProjectId, ref int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWCreateDocumentWithDialog(ref IntPtr filename, ref int ProjectId, ref int DocumentId);

        /// <summary>
        /// The StringBuilder is marshaled as an in/out buffer. Its capacity must be at least
        /// fileNameLen, because the native side may write up to that many characters. For example,
        /// new StringBuilder(260) is paired with 260.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWCreateDocumentWithDialogV2(StringBuilder fileNameInOut, int fileNameLen, ref int projectId, ref int documentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWCreateDocumentWithDialog2(ref IntPtr filename, ref int ProjectId, ref int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWSelectDocuments(int ProjectId);

        /// <summary>
        /// On return, selectedCount holds how many entries the array written to DocItemArray has.
        /// The entries are read one at a time with the PWAccessArray functions, passing that array
        /// pointer and an index.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWSelectDocumentsDlg(IntPtr wnd, int lProjectID, ref int selectedCount, ref IntPtr DocItemArray);

        /// <summary>
        /// This is the same result pair as PWSelectDocumentsDlg, but with no window handle or
        /// project id argument.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWSelectDocumentsDialog(ref int selectedCount, ref IntPtr DocItemArray);

        /// <summary>
        /// The chosen document and project ids are written back through the two ref ints. The bool
        /// return tells whether those values were set.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWSelectDocumentDlg(IntPtr Wnd, int ProjectID, ref int DocIdResult, ref int ProjIdResult);

        /// <summary>
        /// An IntPtr string argument is not converted by the marshaller. The caller must place the
        /// text in unmanaged memory first, for example with Marshal.StringToHGlobalUni, and free it
        /// after the call.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWDocumentExistsByFileName(int projectId, IntPtr fileName);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWDocumentExistsByName(int projectId, IntPtr name);

        /// <summary>
        /// The folder path comes in as an unmanaged string pointer, and the project id comes back
        /// as the int return value.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetProjectIdByNamePath(IntPtr folder);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetDocumentIdByName(int projectId, IntPtr namePtr);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWWorkingDir();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWActiveProjectID();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWProjectName();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWProjectNameAtIndex(int ProjectId);

        /// <summary>
        /// The native side writes the working directory into the StringBuilder. StringResultLen
        /// must not exceed that builder's capacity.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetWorkingDirectory(StringBuilder StringResult, int StringResultLen);

        /// <summary>
        /// The working directory is passed as a StringBuilder, so it is marshaled as an in/out
        /// buffer and the native side may change its text.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWDocumentCopyOut(StringBuilder workingDirectory, int projectId, int documentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWDocumentCheckOut(StringBuilder lworkdir, int ProjectId, int DocumentId);

        /// <summary>
        /// This import is from StringLib.dll and sets no CharSet. The MarshalAs attribute alone
        /// makes the string cross as UTF-16. The string is in-only: the native copy lasts for the
        /// call and changes do not flow back.
        /// </summary>
        [DllImport("StringLib.dll")]
        internal static extern void PassLPWStr([MarshalAs(UnmanagedType.LPWStr)] string s);

        /// <summary>
        /// This variant returns a pointer, while PWDocumentCheckOut2 below returns void, so the
        /// outcome cannot be read from that call's result.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWDocumentCheckOutALT(int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void PWDocumentCheckOut2(int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWGetCheckOutFileName(int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWDocumentCheckIn(int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWDocumentFileNameAtIndex(int ProjectId, int DocumentIndex);

        /// <summary>
        /// Only an index is passed, with no project id. Which list the index refers to is decided
        /// inside the native library.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWDocumentIDFromIndex(int DocumentIndex);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWSelectProjectID(int projectId);

        /// <summary>
        /// The source file, file name and description all cross as unmanaged string pointers the
        /// caller must allocate and free. The new document id is written back through lpDocumentId.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWCreateDGN(ref int lpDocumentId, int ProjectId, IntPtr sSourceFile, IntPtr sFileName, IntPtr sDesc);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWCreateInput(ref int lpDocumentId, int ProjectId, IntPtr sSourceFile, IntPtr sFileName, IntPtr sDesc);

        /// <summary>
        /// Both ids are passed by ref, so the native side may write different project and document
        /// ids back along with the returned name pointer.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWDocumentFileName(ref int lpProjectId, ref int lpDocumentId);

        /// <summary>
        /// Unlike PWCreateDGN, the three strings here are managed strings that the marshaller
        /// copies to UTF-16 for the call only.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWModifyDocument(int lProjectId, int lDocumentId, string NewFileName, string NewName, string NewDesc);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWInitialize(uint ulModule);

        /// <summary>
        /// The error id is returned as a pointer, not an int, so it is read through the pointer
        /// like the message and detail below.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWGetLastErrorId();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWGetLastErrorMessage();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWGetLastErrorDetail();

        /// <summary>
        /// The int returned here is the kind of value PWDocumentFileName2 takes as its appID
        /// argument.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForDECKFiles();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern IntPtr PWDocumentFileName2(ref int lpProjectId, ref int lpDocumentId, int appID);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWIsDocCheckedOut(int ProjectId, int DocumentId);

        /// <summary>
        /// The flag is written into isToMe. The int return is a separate value from that flag.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWIsDocCheckedOutToMe(ref int isToMe, int ProjectId, int DocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWFreeDocument(int ProjectId, int DocumentId);

        /// <summary>
        /// Documents is a native array pointer and DocumentCount tells how many entries it holds.
        /// The count must match the array, such as the selectedCount written by
        /// PWSelectDocumentsDlg.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWFreeDocuments(IntPtr Documents, int DocumentCount);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWRefreshDocumentServerCopy(int lProjectId, int lDocumentId);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWAccessArrayDocumentId(IntPtr Documents, int Index);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWAccessArrayProjectId(IntPtr Documents, int Index);

        /// <summary>
        /// The string at Index is written into StringResult as a pointer. The bool return reports
        /// whether that happened.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWAccessArrayString(IntPtr Strings, int Index, ref IntPtr StringResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWAccessArrayAADOC_ITEM(IntPtr Documents, int Index, ref IntPtr ItemResult);

        /// <summary>
        /// This returns void and hands back the new item only through ItemResult. PWFreeAADOC_Item
        /// takes that same IntPtr.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void PWAllocateAADOC_Item(int DocId, int ProjId, ref IntPtr ItemResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void PWFreeAADOC_Item(IntPtr AadocItemP);

        /// <summary>
        /// These two read the document id and project id held in an item pointer, such as one
        /// written by PWAllocateAADOC_Item or PWAccessArrayAADOC_ITEM.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetDocumentIdFromAADOC_Item(IntPtr Item);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetProjectIdFromAADOC_Item(IntPtr Item);

        /// <summary>
        /// The GUID is passed as a raw pointer, and the two ids are written through the ref ints
        /// when the bool return is true.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetDocumentIdsByGUID(IntPtr pDocGuid, ref int DocIdResult, ref int ProjIdResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetProjectIdByGUID(IntPtr pProjGuid, ref int ProjIdResult);

        /// <summary>
        /// The GUID comes back as a pointer in result, not as a System.Guid value.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetProjectGUIDFromMoniker(IntPtr moniker, ref IntPtr result);

        /// <summary>
        /// Unlike PWGetProjectIdByNamePath, which takes an IntPtr and returns the id directly, this
        /// takes a managed string. It reports through a bool plus a ref id.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWTryGetProjectIdByNamePath(string path, ref int projIdResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWAccessArrayMoniker(IntPtr Monikers, int Index, ref IntPtr MonikerResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWFreeArrayStrings(IntPtr Strings);

        /// <summary>
        /// DocumentCount tells the native side how many entries Documents holds. The monikers come
        /// back as one array pointer in MonikerResults.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetDocumentMonikers(IntPtr Documents, int DocumentCount, ref IntPtr MonikerResults);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetDocumentMoniker(IntPtr Document, ref IntPtr MonikerResult);

        /// <summary>
        /// Here the moniker array is itself passed by ref, so the native side may write a new
        /// pointer into the caller's variable, as well as filling StringsResult.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWMonikersToStrings(ref IntPtr Monikers, int MonikerCount, ref IntPtr StringsResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWMonikerToString(IntPtr Moniker, ref IntPtr StringResult);

        /// <summary>
        /// PWFreeString takes a raw string pointer and returns nothing, so the caller cannot tell
        /// from this call whether the release succeeded.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void PWFreeString(IntPtr String);
        /// <summary>
        /// These two are declared public, but the enclosing class is internal, so they are no more
        /// reachable than the rest.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int PWCopyDocument(int srcProjectId, int srcDocID, int targetProjectID, IntPtr sFileName);
        /// <summary>
        /// The id is a 64-bit long, the same type that PWGUIDFreeDocument takes as UserId.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern long PWGetCurrentUserId();

        /// <summary>
        /// These are two overloads of one native entry point. This one takes a prebuilt native
        /// array pointer, while the next lets the marshaller build an array of UTF-16 string
        /// pointers from a managed string[]. That marshalled array lives only for the call.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWStringsToMonikers(IntPtr Strings, int StringCount, ref IntPtr MonikersResult);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWStringsToMonikers(string[] Strings, int StringCount, ref IntPtr MonikersResult);
        /// <summary>
        /// The class name is an unmanaged string pointer the caller allocates and frees.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWSetIntegratedAppClassName(IntPtr integratedAppClassName);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWAutoLoginSetPref();

        /// <summary>
        /// The native side writes the folder path into the StringBuilder, and size must not exceed
        /// its capacity.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGetProjectPath(int id, StringBuilder path, int size);

        /// <summary>
        /// file, folder and name are managed strings copied in for the call. The project and
        /// document ids are in/out, so both may be changed by the native side.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWCreateDocument(string file, string folder, string name, ref int projectID, ref int documentID);

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWOpenDocument(int projectID, int documentID);

        /// <summary>
        /// Like PWGetApplicationIdForDECKFiles, each of these returns an application id as an int
        /// with no arguments.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForIBNTFiles();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForBRPEFiles();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForEBNTFiles();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForDeedFiles();

        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern int PWGetApplicationIdForNOTEFiles();

        /// <summary>
        /// The id of the new application is written back through applicationId.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWCreateApplication(ref int applicationId, string name);

        /// <summary>
        /// The document GUID is returned as a pointer through GuidResult, taken from a moniker
        /// pointer.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGUIDGetDocumentGuidFromMoniker(IntPtr Moniker, ref IntPtr GuidResult);
        /// <summary>
        /// WorkingDir is copied in as a UTF-16 string. The local file name is written into the
        /// StringBuilder, whose capacity must be at least LocalDocFileNameLength.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGUIDDocumentCheckOut(IntPtr DocGuid, string WorkingDir, StringBuilder LocalDocFileName, int LocalDocFileNameLength);
        /// <summary>
        /// UserId is a long, matching the type PWGetCurrentUserId returns.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGUIDFreeDocument(IntPtr DocGuid, long UserId);
        /// <summary>
        /// The GUID pointer written to GuidResult is the kind of value PWGUIDFreeGUID takes.
        /// </summary>
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern bool PWGUIDGetDocumentGUIDByIds(int DocId, int ProjId, ref IntPtr GuidResult);
        [DllImport("pwbridge.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern void PWGUIDFreeGUID(IntPtr Guid);
    }
}
