/*
 * Tests that the add-in starts and that its key-ins are wired. The first test builds `Program`
 * through reflection with a zero handle and calls `Run`. It then checks that settings are saved as
 * soon as they change, that both title block schemas expose section fields in `GeneralFields`,
 * that the signature section name was loaded, and that the help file exists under `Resources`. The
 * second test reads the embedded key-in tree named by the `AddIn` attribute and checks each
 * handler against `KeyinCommands`.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bentley.MstnPlatformNET;
using Xunit;

namespace TitleBlock.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Covers instance members of any visibility, so the constructor and `Run` are found
        /// whatever their access.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Constructs the add-in and calls Run as MicroStation (and the host example) does.</summary>
        internal static int RunAddIn()
        {
            var addIn = Activator.CreateInstance(typeof(Program), Any, null, new object[] { IntPtr.Zero }, null);
            // `Run` gets an empty argument array, and its result is cast to int so the caller can
            // expect 0.
            return (int)typeof(Program).GetMethod("Run", Any).Invoke(addIn, new object[] { new string[0] });
        }

        [Fact]
        public void RunLoadsTheShippedSettings()
        {
            Assert.Equal(0, RunAddIn());

            // From now on a changed setting is saved at once.
            Properties.Settings.Default.ProjectFileSpec = "saved.tbproj";
            // `Reload` rereads the stored values, so an equal value afterwards shows the
            // assignment was written out, not just held in memory.
            Properties.Settings.Default.Reload();
            Assert.Equal("saved.tbproj", Properties.Settings.Default.ProjectFileSpec);
            // Resets the value so the test's setting is not left stored.
            Properties.Settings.Default.ProjectFileSpec = "";

            foreach (var name in new[] { "RoadwayTitleBlock", "BridgeTitleBlock" })
            {
                Assert.True(ApplicationSettings.TryFindSchemaByName(name, out var schema));
                var view = schema.View.Single(v => v.name == "GeneralFields");
                Assert.Contains("sectionnumber", view.FieldName);
                Assert.Contains("sectionname", view.FieldName);
            }
            // `SelectMany` flattens each entry's `SectionName` collection, so a match in any entry
            // passes.
            Assert.Contains("01-SIGNATURE SHEET", ApplicationSettings.GARTATORSectionNames.SelectMany(s => s.SectionName));
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", ApplicationSettings.HelpFileName)));
        }

        [Fact]
        public void EveryKeyinNamesAStaticHandler()
        {
            var tree = typeof(Program).GetCustomAttribute<AddInAttribute>().KeyinTree;
            XNamespace ns = "http://www.bentley.com/schemas/1.0/MicroStation/AddIn/KeyinTree.xsd";
            var handlers = XDocument.Load(typeof(Program).Assembly.GetManifestResourceStream(tree)).Descendants(ns + "KeyinHandler").ToList();

            // Adding or removing a key-in handler means this count must change.
            Assert.Equal(2, handlers.Count);
            foreach (var function in handlers.Select(h => (string)h.Attribute("Function")))
            {
                // Uses the text after the last dot as the method name; with no dot, `LastIndexOf`
                // gives -1 and the whole string is used.
                var method = typeof(KeyinCommands).GetMethod(function.Substring(function.LastIndexOf('.') + 1), BindingFlags.Static | BindingFlags.Public);
                Assert.True(function.StartsWith(typeof(KeyinCommands).FullName + ".") && method != null, function);
                Assert.Equal(new[] { typeof(string) }, method.GetParameters().Select(p => p.ParameterType));
            }
        }
    }
}
