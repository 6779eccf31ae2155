using MapInfo.Types;
using RegisterVector;
using System;

namespace RegisterVector.Example
{
    /// <summary>
    /// Does MapInfo Pro's part, and RegisterVector.mbx's, with the stand-in host: opens a map
    /// window and two tables, starts the add-in, hands it the tables and opens the dialog.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var host = new StandInHost();
            host.OpenWindow(WindowType.Mapper, "Reference Map");
            var tables = new[] { "Parcels", "Roads" };
            foreach (var table in tables)
                host.RunMapBasicCommand("Open Table \"" + table + ".TAB\"", true);

            // As the mbx's Main does.
            var addIn = new MapInfoProRegVecAddIn();
            addIn.Initialize(host, "RegisterVector.mbx");
            // As the mbx's GetOpenTables does: the open tables in one call.
            addIn.GetOpenTables(tables, tables.Length);
            Console.WriteLine("Tables the dialog lists:");
            foreach (var table in addIn.OpenTables)
                Console.WriteLine("  " + table);

            // WPF opens the dialog on Windows; under Mono this call stops for want of it.
            addIn.ShowMainWindow();
            addIn.Unload();
        }
    }
}
