/*
 * Shows an About message and, when a map is open, a modal main window inside MapInfo Pro.
 * ShowMainWindow asks the MapBasic side to run its GetOpenTables subroutine, then reads
 * OpenTables, the list that this class's GetOpenTables method clears and refills. Initialize must
 * run first because it creates that list, and until then OpenTables is null.
 */
using MapInfo.Types;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace RegisterVector
{
    public class MapInfoProRegVecAddIn : MapInfoProAddInBase
    {
        public ObservableCollection<string> OpenTables;

        public override void Initialize(IMapInfoPro mapInfoApplication, string mbxname)
        {
            base.Initialize(mapInfoApplication, mbxname);
            OpenTables = new ObservableCollection<string>();
        }

        public void ShowAboutWindow()
        {
            var msg = Properties.Resources.About_Text + "\n\n" + Properties.Resources.About_Text2 + "\n\n" + Properties.Resources.About_Text3;
            MessageBox.Show(msg, Properties.Resources.About_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void ShowMainWindow()
        {
            ThisApplication.CallMapBasicSubroutine("GetOpenTables");

            var windowfound = MapInfoApplication.Windows.Any(wi => wi.WindowType == WindowType.Mapper);             // is there an open map to display ?

            // An empty table list or the lack of any Mapper window among the host's windows ends
            // here with an error message, so MainWindow is only built when both are present.
            if (OpenTables.Count == 0 || !windowfound)
            {
                MessageBox.Show(Properties.Resources.NoOpenMapsErrorMsg);
                return;
            }

            var mainWindow = new MainWindow(MapInfoApplication, MapInfoEvent, this);
            // Setting the WPF window's owner to the host's main window handle keeps this modal
            // dialog tied to MapInfo Pro's window.
            new WindowInteropHelper(mainWindow).Owner = MapInfoApplication.MainHwnd;
            mainWindow.ShowDialog();
        }

        /// <summary>
        /// Replaces the list with the tables handed over, so each hand-over lists them once; a
        /// size above tables.Length throws IndexOutOfRangeException.
        /// </summary>
        public void GetOpenTables(string[] tables, int size)
        {
            OpenTables.Clear();
            for (var i = 0; i < size; i++)
            {
                OpenTables.Add(tables[i]);
            }
        }

        public override void Unload()
        {
            // nothing to unload
        }
    }
}
