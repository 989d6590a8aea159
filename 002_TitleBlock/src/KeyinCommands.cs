/*
 * Key-in entry points. LoadTitleBlock ignores its argument and asks the running add-in instance to
 * build its main control.
 */
using Bentley.Interop.MicroStationDGN;

namespace TitleBlock
{
    public static class KeyinCommands
    {
        public static void LoadTitleBlock(string unparsed)
        {
            Program.App.LoadMain();
        }

        public static void AddAndIncrementDrawingNumbers(string startNumber)
        {
            Active.InfoMessage("AddAndIncrementDrawingNumbers - NOT IMPLEMENTED");
        }
    }
}
