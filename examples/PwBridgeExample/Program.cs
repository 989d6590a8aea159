// Uses pwbridge.net the way an add-in does: initialise, create a document from a local file in a
// project folder, read its URI, check it out, change the local copy, check it in, and print the
// server copy's text. Here it runs over the ProjectWise stand-in (stubs/ProjectWise).
// Usage: PwBridgeExample [project folder, default Demo]
using System;
using System.IO;
using System.Text;
using pwbridge.net;

static class PwBridgeExample
{
    static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : "Demo";
        if (!PwBridge.InitPWSupport("PWBRIDGEEXAMPLE"))
            return Fail("initialise ProjectWise");
        int projectId = PwBridge.GetProjectIdByNamePath(folder);
        if (projectId < 0)
            return Fail("find the project folder " + folder);

        string name = "example-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt";
        string localFile = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(localFile, "Created by PwBridgeExample.\n");
        int documentId = PwBridge.CreateNewDocument(projectId, localFile, name, "An example document");
        if (documentId <= 0)
            return Fail("create the document " + name);

        IntPtr item = IntPtr.Zero;
        PwBridge.AllocateAADOC_Item(documentId, projectId, ref item);
        bool hasUri = PwBridge.GetURIFromDocument(item, out string uri);
        PwBridge.FreeAADOC_Item(item);
        if (!hasUri)
            return Fail("read the document's URI");
        Console.WriteLine("Created " + uri.Replace("&space;", " "));

        var localPath = new StringBuilder(256);
        if (!PwBridge.DocumentCheckOut(ref localPath, projectId, documentId))
            return Fail("check the document out");
        Console.WriteLine("Checked out to " + localPath);
        File.AppendAllText(localPath.ToString(), "Changed in the local copy.\n");
        if (!PwBridge.DocumentCheckIn(projectId, documentId))
            return Fail("check the document in");

        var serverCopy = new StringBuilder(256);
        if (!PwBridge.DocumentCopyOut(ref serverCopy, projectId, documentId))
            return Fail("copy the document out");
        Console.WriteLine("Checked in. The server copy reads:");
        Console.Write(File.ReadAllText(serverCopy.ToString()));
        return 0;
    }

    static int Fail(string what)
    {
        Console.Error.WriteLine("Failed to " + what + ": " + PwBridge.ErrorMessage());
        return 1;
    }
}
