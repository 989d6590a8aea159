// Does MicroStation's part for an add-in, and no more, over the MicroStation stand-in
// (stubs/MicroStation): loads the add-in assembly, constructs its [AddIn] class through the
// (IntPtr) constructor, calls Run, then sends each key-in to the handler its key-in table names.
// Usage: MicroStationHost <add-in.dll> ["KEYIN TEXT" ...]
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.MstnPlatformNET;

static class MicroStationHost
{
    /// <summary>
    /// Combined with Instance or Static below so reflection finds members of either visibility: the
    /// AddIn base class makes both its constructor and Run protected.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;

    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: MicroStationHost <add-in.dll> [\"KEYIN TEXT\" ...]");
            return 2;
        }
        var assembly = Assembly.LoadFrom(args[0]);
        Type[] types;
        // GetTypes throws when any type fails to load; the catch keeps the types that did load, so
        // an add-in with some unresolved dependencies can still be searched for its [AddIn] class.
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        var addInType = types.First(t => t.GetCustomAttribute<AddInAttribute>() != null);

        // IntPtr.Zero is passed as the descriptor, the one argument of the AddIn base constructor.
        var addIn = Activator.CreateInstance(addInType, BindingFlags.Instance | Any, null, new object[] { IntPtr.Zero }, null);
        // A nonzero result from Run ends the host with that same exit code before any key-in is
        // sent.
        int code = (int)addInType.GetMethod("Run", BindingFlags.Instance | Any).Invoke(addIn, new object[] { new string[0] });
        Console.WriteLine(addInType.FullName + ".Run returned " + code);
        if (code != 0)
            return code;

        XNamespace ns = "http://www.bentley.com/schemas/1.0/MicroStation/AddIn/KeyinTree.xsd";
        var keyinTree = XDocument.Load(assembly.GetManifestResourceStream(addInType.GetCustomAttribute<AddInAttribute>().KeyinTree));
        // Sorted longest key-in first so the most specific entry wins: with entries "TB" and "TB
        // OPEN", the key-in "TB OPEN X" goes to "TB OPEN".
        var handlers = keyinTree.Descendants(ns + "KeyinHandler")
            .Select(h => new { Keyin = (string)h.Attribute("Keyin"), Function = (string)h.Attribute("Function") })
            .OrderByDescending(h => h.Keyin.Length).ToList();

        foreach (var keyin in args.Skip(1))
        {
            var handler = handlers.FirstOrDefault(h => keyin.StartsWith(h.Keyin, StringComparison.OrdinalIgnoreCase));
            if (handler == null)
            {
                Console.WriteLine("Unknown key-in: " + keyin);
                continue;
            }
            // Function holds a type's full name and a method name joined by a dot, so the last dot
            // splits them, and the method must be static.
            int dot = handler.Function.LastIndexOf('.');
            var method = assembly.GetType(handler.Function.Substring(0, dot)).GetMethod(handler.Function.Substring(dot + 1), BindingFlags.Static | Any);
            try
            {
                // The handler gets the text after the matched key-in, trimmed: "TB OPEN  x " gives
                // "x". Only TargetInvocationException, which wraps what the handler throws, is
                // reported, and the loop goes on to the next key-in.
                method.Invoke(null, new object[] { keyin.Substring(handler.Keyin.Length).Trim() });
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("Key-in " + keyin + " (" + handler.Function + ") failed: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
        return 0;
    }
}
