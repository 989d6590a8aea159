/*
 * Serializes any object to indented JSON. The one change is that values written directly inside an
 * array are preceded by a single space rather than a new indented line.
 */
using Newtonsoft.Json;
using System.IO;

namespace TitleBlock.Project
{
    public class CustomProjectJsonWriter : JsonTextWriter
    {
        public CustomProjectJsonWriter(TextWriter writer) : base(writer)
        {
        }
        protected override void WriteIndent()
        {
            // Inside an array only a space is written; objects nested in an array switch the state
            // away from Array and keep normal indentation.
            if (WriteState == WriteState.Array)
            {
                WriteIndentSpace();
            }
            else
            {
                base.WriteIndent();
            }
        }
        public static string Serialize(object o)
        {
            using (var sw = new StringWriter())
            using (JsonWriter writer = new CustomProjectJsonWriter(sw))
            {
                writer.Formatting = Formatting.Indented;
                new JsonSerializer().Serialize(writer, o);
                return sw.ToString();
            }
        }
    }
}
