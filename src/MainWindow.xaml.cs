/*
 * Runs a dialog that collects three matching point pairs from two embedded map windows and hands
 * them to MapBasic routines to compute and finish a registration. The constructor subscribes to
 * the host's selection and mouse-move events, lists map windows and tables, and registers the
 * custom tools. Picking a table or a source map opens an embedded control or reference map,
 * rebuilds its point table, and resets that side's text boxes and counter. Each drop or text edit
 * writes a numbered point into cntr_bannus or ref_bannus through UpdateMapPoints. Finish runs
 * three checked calculation calls before FinishExecution, and closing unhooks events, cleans up,
 * closes windows and unregisters tools.
 */
using MapInfo.Events;
using MapInfo.Types;
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RegisterVector
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private int _windowId = -1;
        /// <summary>
        /// Id of the embedded control map, or -1 when none is open; CloseWindow always returns -1,
        /// so each close also resets this field.
        /// </summary>
        private int _controlWindowId = -1;
        /// <summary>
        /// Id of the embedded reference map, with the same -1 convention as the control id.
        /// </summary>
        private int _referenceWindowId = -1;
        /// <summary>
        /// Number of points placed on the control map, 0 to 3; DropPointsOnExecute uses it to
        /// choose the next slot and pulls it back to 3 after an overflow.
        /// </summary>
        private int _cntrPointsDropped = 0;
        /// <summary>
        /// Reference-map twin of the control counter, reset to 0 whenever a new reference map is
        /// built.
        /// </summary>
        private int _refPointsDropped = 0;
        private string _controlX1Text = "0";
        private string _controlX2Text = "0";
        private string _controlX3Text = "0";
        private string _controlY1Text = "0";
        private string _controlY2Text = "0";
        private string _controlY3Text = "0";
        private string _refX1Text = "0";
        private string _refX2Text = "0";
        private string _refX3Text = "0";
        private string _refY1Text = "0";
        private string _refY2Text = "0";
        private string _refY3Text = "0";
        /// <summary>
        /// True while a single row of either point table is selected; DropPointsOnExecute then
        /// replaces that point instead of adding a new one.
        /// </summary>
        private bool _isPointSelected = false;
        /// <summary>
        /// Tool ids are static, so every instance of the window shares them; the click handlers
        /// treat -1 as not registered, while DestroyToolButtons skips 0.
        /// </summary>
        public static int SelectToolButton;
        public static int PanToolButton;
        public static int ZoomInToolButton;
        public static int ZoomOutToolButton;
        public static int DropPointsToolButton;
        public DelegateCommand SnapCommand;
        public DelegateCommand DropPointsCommand;
        private readonly IMapInfoPro _mapInfoApplication;
        private readonly IMapBasicApplication _mapBasicApplication;
        private readonly MapInfoProRegVecAddIn _addIn;
        private readonly IMapInfoEvents _mapInfoEvents;
        private ObservableCollection<MyWindowInfo> _openMapWindows;
        private ObservableCollection<string> _openTables;
        /// <summary>
        /// Holds "C" or "R" plus a digit from 1 to 3, for example "C2"; only read while
        /// _isPointSelected is true.
        /// </summary>
        private string _selectedPoint;
        /// <summary>
        /// Id of the map window the mouse last moved over, set by the mouse-move handler; a drop is
        /// filed under whichever map matches it.
        /// </summary>
        private int _frontWindow;

        public ObservableCollection<MyWindowInfo> OpenMapWindowCollection
        {
            get => this._openMapWindows;
            set => this._openMapWindows = value;
        }

        public ObservableCollection<string> OpenTablesCollection
        {
            get => this._openTables;
            set => this._openTables = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and the method just returns.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged == null)
                return;
            this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Twelve string properties hold X and Y for three control and three reference points; they
        /// start at "0" and are parsed only in UpdateMapPoints, so any text can sit here.
        /// </summary>
        public string ControlX1Text
        {
            get => this._controlX1Text;
            set
            {
                // String equality here is ordinal, so "1" and "1.0" count as different values
                // and raise PropertyChanged.
                if (value == this._controlX1Text)
                    return;
                this._controlX1Text = value;
                this.OnPropertyChanged(nameof(ControlX1Text));
            }
        }

        /// <summary>
        /// Same guard and notification as ControlX1Text; this pattern repeats for every point
        /// property below.
        /// </summary>
        public string ControlX2Text
        {
            get => this._controlX2Text;
            set
            {
                if (value == this._controlX2Text)
                    return;
                this._controlX2Text = value;
                this.OnPropertyChanged(nameof(ControlX2Text));
            }
        }

        public string ControlX3Text
        {
            get => this._controlX3Text;
            set
            {
                if (value == this._controlX3Text)
                    return;
                this._controlX3Text = value;
                this.OnPropertyChanged(nameof(ControlX3Text));
            }
        }

        public string ControlY1Text
        {
            get => this._controlY1Text;
            set
            {
                if (value == this._controlY1Text)
                    return;
                this._controlY1Text = value;
                this.OnPropertyChanged(nameof(ControlY1Text));
            }
        }

        public string ControlY2Text
        {
            get => this._controlY2Text;
            set
            {
                if (value == this._controlY2Text)
                    return;
                this._controlY2Text = value;
                this.OnPropertyChanged(nameof(ControlY2Text));
            }
        }

        public string ControlY3Text
        {
            get => this._controlY3Text;
            set
            {
                if (value == this._controlY3Text)
                    return;
                this._controlY3Text = value;
                this.OnPropertyChanged(nameof(ControlY3Text));
            }
        }

        public string RefX1Text
        {
            get => this._refX1Text;
            set
            {
                if (value == this._refX1Text)
                    return;
                this._refX1Text = value;
                this.OnPropertyChanged(nameof(RefX1Text));
            }
        }

        public string RefX2Text
        {
            get => this._refX2Text;
            set
            {
                if (value == this._refX2Text)
                    return;
                this._refX2Text = value;
                this.OnPropertyChanged(nameof(RefX2Text));
            }
        }

        public string RefX3Text
        {
            get => this._refX3Text;
            set
            {
                if (value == this._refX3Text)
                    return;
                this._refX3Text = value;
                this.OnPropertyChanged(nameof(RefX3Text));
            }
        }

        public string RefY1Text
        {
            get => this._refY1Text;
            set
            {
                if (value == this._refY1Text)
                    return;
                this._refY1Text = value;
                this.OnPropertyChanged(nameof(RefY1Text));
            }
        }

        public string RefY2Text
        {
            get => this._refY2Text;
            set
            {
                if (value == this._refY2Text)
                    return;
                this._refY2Text = value;
                this.OnPropertyChanged(nameof(RefY2Text));
            }
        }

        public string RefY3Text
        {
            get => this._refY3Text;
            set
            {
                if (value == this._refY3Text)
                    return;
                this._refY3Text = value;
                this.OnPropertyChanged(nameof(RefY3Text));
            }
        }

        public MainWindow(
            IMapInfoPro mapInfoApplication,
            IMapInfoEvents mapInfoEvents,
            MapInfoProRegVecAddIn addIn)
        {
            this._mapInfoApplication = mapInfoApplication;
            this._mapBasicApplication = addIn.ThisApplication;
            this._mapInfoEvents = mapInfoEvents;
            this._addIn = addIn;
            // Both handlers are removed again in MainWindow_Closing, so the host does not keep
            // calling into a closed window.
            this._mapInfoEvents.SelectionChanged += this.mapInfoEvents_SelectionChanged;
            this._mapInfoEvents.MapWindowMouseMove += this.mapInfoEvents_MapWindowMouseMove;
            this.Closing += this.MainWindow_Closing;
            // The two collections are filled before InitializeComponent, and CreateButtons runs
            // after it because it assigns a command to ButtonSnap, which InitializeComponent
            // creates.
            this.GetMapWindows();
            this.GetTables();
            this.InitializeComponent();
            this.CreateButtons();
        }

        /// <summary>
        /// Only windows of type Mapper are wrapped and listed; after the list is built, the
        /// MapBasic subroutine MapWindows_mod is called.
        /// </summary>
        private void GetMapWindows()
        {
            this._openMapWindows = new ObservableCollection<MyWindowInfo>();
            foreach (IWindowInfo window in this._mapInfoApplication.Windows)
            {
                if (window.WindowType == WindowType.Mapper)
                {
                    MyWindowInfo myWindowInfo = new MyWindowInfo(window);
                    this._openMapWindows.Add(myWindowInfo);
                }
            }
            this._mapBasicApplication.CallMapBasicSubroutine("MapWindows_mod");
        }

        private void GetTables()
        {
            // The window keeps whatever collection the add-in's OpenTables returns, and
            // MainWindow_Closing clears the add-in's collection when the dialog shuts.
            this._openTables = this._addIn.OpenTables;
            this._mapBasicApplication.CallMapBasicSubroutine("Table_Create");
        }

        private void CreateButtons()
        {
            // The four navigation tools are registered by numeric id only; the returned ids are
            // stored statically for the click handlers and DestroyToolButtons.
            MainWindow.SelectToolButton = this._mapInfoApplication.RegisterCustomTool(1701, 33, "-1", false);
            MainWindow.PanToolButton = this._mapInfoApplication.RegisterCustomTool(1702, 33, "-1", false);
            MainWindow.ZoomInToolButton = this._mapInfoApplication.RegisterCustomTool(1705, 33, "-1", false);
            MainWindow.ZoomOutToolButton = this._mapInfoApplication.RegisterCustomTool(1706, 33, "-1", false);
            // ToolCanExecute always returns true, so the drop tool and the snap button are never
            // disabled through their commands.
            this.DropPointsCommand = new DelegateCommand(this.DropPointsOnExecute, this.ToolCanExecute);
            // The drop tool is registered with a command adapter, so a click with this tool in a
            // map runs DropPointsOnExecute.
            MainWindow.DropPointsToolButton = this._mapInfoApplication.RegisterCustomTool(CommandAdapters.ViewToContractAdapter(this.DropPointsCommand), null, 34, "164", false);
            this.SnapCommand = new DelegateCommand(this.SnapOnExecute, this.ToolCanExecute);
            // The snap command goes through the same contract adapter as the drop tool and is then
            // cast back to ICommand for the button.
            this.ButtonSnap.Command = (ICommand)CommandAdapters.ViewToContractAdapter(this.SnapCommand);
        }

        /// <summary>
        /// Each tool button makes its registered tool current in the host; an id of -1 leaves the
        /// current tool as it is.
        /// </summary>
        private void ButtonSelect_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainWindow.SelectToolButton == -1)
                return;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.SelectToolButton);
        }

        private void ButtonPan_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainWindow.PanToolButton == -1)
                return;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.PanToolButton);
        }

        private void ButtonZoomIn_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainWindow.ZoomInToolButton == -1)
                return;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.ZoomInToolButton);
        }

        private void ButtonZoomOut_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainWindow.ZoomOutToolButton == -1)
                return;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.ZoomOutToolButton);
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate button counts as Off. Each embedded
        /// map whose id is not -1 gets the command, for example "Set Window 5 Snap Mode On",
        /// reference map first.
        /// </summary>
        private void SnapOnExecute(object obj)
        {
            string onOff;
            if (this.ButtonSnap.IsChecked == true)
                onOff = "On";
            else
                onOff = "Off";
            if (this._referenceWindowId != -1)
                this._mapInfoApplication.RunMapBasicCommand(string.Format("Set Window {0} Snap Mode {1}", this._referenceWindowId, onOff), true);
            if (this._controlWindowId == -1)
                return;
            this._mapInfoApplication.RunMapBasicCommand(string.Format("Set Window {0} Snap Mode {1}", this._controlWindowId, onOff), true);
        }

        private void ButtonDropPoints_OnClick(object sender, RoutedEventArgs e)
        {
            if (MainWindow.DropPointsToolButton == -1)
                return;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.DropPointsToolButton);
        }

        /// <summary>
        /// The front map is set as the coordinate system before the click position is read, so X
        /// and Y come back in that map's system. The control map uses its own window system, while
        /// the reference map uses the clause returned by MapperInfo for the reference window.
        /// </summary>
        private void DropPointsOnExecute(object obj)
        {
            string coordSysCommand = null;
            if (this._frontWindow == this._controlWindowId)
            {
                coordSysCommand = "Set CoordSys Window " + this._controlWindowId;
            }
            else
            {
                if (this._frontWindow == this._referenceWindowId)
                {
                    coordSysCommand = "Set " + this._mapInfoApplication.EvalMapBasicCommand(string.Format("MapperInfo({0},17)", this._referenceWindowId));
                }
            }
            this._mapInfoApplication.RunMapBasicCommand(coordSysCommand, true);
            // The two CommandInfo results are taken as the X and Y of the click and kept as
            // strings all the way to the map update.
            string xValue = this._mapInfoApplication.EvalMapBasicCommand("commandinfo(1)");
            string yValue = this._mapInfoApplication.EvalMapBasicCommand("commandinfo(2)");
            bool bIsControl;
            int pointDropped;
            if (this._frontWindow == this._controlWindowId)
            {
                // The counter rises here; below, a drop that replaces a selected point lowers it
                // again, so it counts points rather than drops.
                ++this._cntrPointsDropped;
                pointDropped = this._cntrPointsDropped;
                bIsControl = true;
            }
            else
            {
                if (this._frontWindow == this._referenceWindowId)
                {
                    ++this._refPointsDropped;
                    pointDropped = this._refPointsDropped;
                    bIsControl = false;
                }
                else
                {
                    // A drop on any window other than the two embedded maps shows a message naming
                    // that window id and writes nothing.
                    MessageBox.Show(Properties.Resources.DropPtsErrorMsg1 + this._frontWindow, Properties.Resources.DropPtsErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            // Replacing a selected point: with two control points placed and C1 selected, the
            // counter first rises to 3, then pointDropped becomes 1 and the counter falls back to
            // 2. Point 1 is rewritten and the count is unchanged. A selection on the other map's
            // table is ignored.
            if (this._isPointSelected)
            {
                if (bIsControl && this._selectedPoint[0] == 'C')
                {
                    // The second character of the selection string is the point number, so "C3"
                    // gives 3.
                    pointDropped = Convert.ToInt32(this._selectedPoint[1].ToString());
                    --this._cntrPointsDropped;
                }
                else if (!bIsControl && this._selectedPoint[0] == 'R')
                {
                    pointDropped = Convert.ToInt32(this._selectedPoint[1].ToString());
                    --this._refPointsDropped;
                }
            }
            if (bIsControl)
            {
                // The slot number chooses which text boxes are enabled and filled; setting the
                // properties raises PropertyChanged for the bound boxes.
                switch (pointDropped)
                {
                    case 1:
                        this.TBControlPointX1.IsEnabled = true;
                        this.TBControlPointY1.IsEnabled = true;
                        this.ControlX1Text = xValue;
                        this.ControlY1Text = yValue;
                        break;
                    case 2:
                        this.TBControlPointX2.IsEnabled = true;
                        this.TBControlPointY2.IsEnabled = true;
                        this.ControlX2Text = xValue;
                        this.ControlY2Text = yValue;
                        break;
                    case 3:
                        this.TBControlPointX3.IsEnabled = true;
                        this.TBControlPointY3.IsEnabled = true;
                        this.ControlX3Text = xValue;
                        this.ControlY3Text = yValue;
                        break;
                    // A fourth drop without a selection makes the counter 4 and lands here; the
                    // counter goes back to 3, a message is shown, and no point is written.
                    default:
                        MessageBox.Show(Properties.Resources.DropPtsErrorMsg2, Properties.Resources.DropPtsErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        this._cntrPointsDropped = 3;
                        return;
                }
            }
            else
            {
                switch (pointDropped)
                {
                    case 1:
                        this.TBRefPointX1.IsEnabled = true;
                        this.TBRefPointY1.IsEnabled = true;
                        this.RefX1Text = xValue;
                        this.RefY1Text = yValue;
                        break;
                    case 2:
                        this.TBRefPointX2.IsEnabled = true;
                        this.TBRefPointY2.IsEnabled = true;
                        this.RefX2Text = xValue;
                        this.RefY2Text = yValue;
                        break;
                    case 3:
                        this.TBRefPointX3.IsEnabled = true;
                        this.TBRefPointY3.IsEnabled = true;
                        this.RefX3Text = xValue;
                        this.RefY3Text = yValue;
                        break;
                    default:
                        MessageBox.Show(Properties.Resources.DropPtsErrorMsg2, Properties.Resources.DropPtsErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        this._refPointsDropped = 3;
                        return;
                }
            }
            // The map point is written only after its slot has been filled, so the overflow path
            // never reaches UpdateMapPoints.
            this.UpdateMapPoints(bIsControl, pointDropped, xValue, yValue);
            // Finish turns on once each map has its three points.
            if (this._cntrPointsDropped < 3 || this._refPointsDropped < 3)
                return;
            this.ButtonFinish.IsEnabled = true;
        }

        private bool ToolCanExecute(object param) => true;

        /// <summary>
        /// Any earlier reference map is closed first, so at most one embedded reference map exists.
        /// If the selection is not a MyWindowInfo, no map is built, but the reference boxes are
        /// still reset below.
        /// </summary>
        private void ComboBoxSelectMapWindow_OnSelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this._referenceWindowId = this.CloseWindow(this._referenceWindowId);
            if (this.ComboBoxSelectMapWindow.SelectedItem is MyWindowInfo selectedItem)
            {
                int windowId = selectedItem.WindowId;
                // The WindowInfo result for the chosen source window becomes the command used to
                // build the embedded copy, and its new id is returned through _referenceWindowId.
                string mapObject = this._mapInfoApplication.EvalMapBasicCommand(string.Format("WindowInfo({0}, 15)", windowId));
                INativeHandleContract mapWindowHandle = this._mapInfoApplication.CreateUnattachedWindow(mapObject, out this._referenceWindowId);
                // When no handle comes back, the method returns before the boxes are cleared and
                // before Finish is disabled.
                if (mapWindowHandle == null)
                    return;
                this.MapperReference.Content = FrameworkElementAdapters.ContractToViewAdapter(mapWindowHandle);
                this._mapInfoApplication.RunMapBasicCommand(string.Format("Set Window {0} Front", this._referenceWindowId), true);
                // The coordinate clause comes from the chosen source window, not from the new
                // copy; it is always stored in strDoc2CoordSys.
                string coordsysClause = this._mapInfoApplication.EvalMapBasicCommand(string.Format("MapperInfo({0},17)", windowId));
                this._mapBasicApplication.GetGlobalVariable("strDoc2CoordSys").Value = coordsysClause;
                // The match is case-insensitive but fixed to index 9, so "non" anywhere else in
                // the clause does not count. When it matches, the clause used below is replaced by
                // the CallGetBounds result for the embedded window; otherwise it is stored in
                // g_strMapperCoord2.
                if (coordsysClause.IndexOf("non", StringComparison.InvariantCultureIgnoreCase) == 9)
                    coordsysClause = this._mapBasicApplication.EvaluateMapBasicFunction("CallGetBounds", this._referenceWindowId.ToString());
                else
                    this._mapBasicApplication.GetGlobalVariable("g_strMapperCoord2").Value = coordsysClause;
                // The reference point table is dropped and created again in the chosen system, so
                // old points vanish, and the counter is reset to match.
                this._mapInfoApplication.RunMapBasicCommand("Drop Map ref_bannus\nCreate Map for ref_bannus " + coordsysClause, true);
                this._refPointsDropped = 0;
                // The fresh table becomes layer 1 of the embedded map, editable and auto-labelled;
                // UpdateMapPoints later relies on it being layer 1.
                this._mapInfoApplication.RunMapBasicCommand("Add Map layer ref_bannus\nset map layer 1 editable on\nset map layer 1 label auto on\nSet Map Layer 1 Label Font (\"Arial\",1,10,255)\nSet Map Layer 1 Display Global Global Symbol (35,255,18)", true);
            }
            this.ClearRefTextBoxes();
            // Only the reference boxes are disabled; each one turns back on as its point is
            // dropped.
            this.EnableTextBoxes(false, false, true);
            this.ButtonFinish.IsEnabled = false;
            this.ButtonSelect.IsChecked = true;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.SelectToolButton);
        }

        /// <summary>
        /// Mirrors the reference-map handler for the control side: the old control map is closed
        /// and a new one is built with "Map From" the chosen table. A null selection stops after
        /// the close, leaving the control boxes as they were.
        /// </summary>
        private void ComboBoxSelectTable_OnSelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this._controlWindowId = this.CloseWindow(this._controlWindowId);
            object selectedItem = this.ComboBoxSelectTable.SelectedItem;
            if (selectedItem == null)
                return;
            INativeHandleContract mapWindowHandle = this._mapInfoApplication.CreateUnattachedWindow(string.Format("Map From {0}", selectedItem), out this._controlWindowId);
            if (mapWindowHandle == null)
                return;
            this.MapperControl.Content = FrameworkElementAdapters.ContractToViewAdapter(mapWindowHandle);
            this._mapInfoApplication.RunMapBasicCommand(string.Format("Set Window {0} Front", this._controlWindowId), true);
            // The value returned by MapperInfo for the new control window is used as the creation
            // clause of cntr_bannus.
            string mapperCoord = this._mapInfoApplication.EvalMapBasicCommand(string.Format("MapperInfo({0}, 22)", this._controlWindowId));
            this._mapInfoApplication.RunMapBasicCommand("Drop Map cntr_bannus\nCreate Map for cntr_bannus " + mapperCoord, true);
            this._cntrPointsDropped = 0;
            this._mapInfoApplication.RunMapBasicCommand("Add Map layer cntr_bannus\nset map layer 1 editable on\nset map layer 1 label auto on\nSet Map Layer 1 Label Font (\"Arial\",1,10,255)\nSet Map Layer 1 Display Global Global Symbol (35,255,18)", true);
            this.ClearControlTextBoxes();
            this.EnableTextBoxes(false, true, false);
            this.ButtonFinish.IsEnabled = false;
            this.ButtonSelect.IsChecked = true;
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.SelectToolButton);
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// The three calculation calls run in order; after each one, g_L_Valid equal to "F" ends
        /// the dialog with DialogResult false and a message. The first two take the control points
        /// with the reference X or Y values, and the third takes the reference points with the
        /// control Y values.
        /// </summary>
        private void ButtonFinish_Click(object sender, RoutedEventArgs e)
        {
            string ctrlX1 = this.ControlX1Text;
            string ctrlX2 = this.ControlX2Text;
            string ctrlX3 = this.ControlX3Text;
            string ctrlY1 = this.ControlY1Text;
            string ctrlY2 = this.ControlY2Text;
            string ctrlY3 = this.ControlY3Text;
            string refX1 = this.RefX1Text;
            string refX2 = this.RefX2Text;
            string refX3 = this.RefX3Text;
            string refY1 = this.RefY1Text;
            string refY2 = this.RefY2Text;
            string refY3 = this.RefY3Text;
            this._mapBasicApplication.CallMapBasicSubroutine("CallCalc3Unknowns_1", ctrlX1, ctrlY1, ctrlX2, ctrlY2, ctrlX3, ctrlY3, refX1, refX2, refX3);
            if (this._mapBasicApplication.GetGlobalVariable("g_L_Valid").Value == "F")
            {
                this.DialogResult = false;
                MessageBox.Show(Properties.Resources.FinishErrorMsg, Properties.Resources.FinishErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.Close();
                return;
            }
            this._mapBasicApplication.CallMapBasicSubroutine("CallCalc3Unknowns_2", ctrlX1, ctrlY1, ctrlX2, ctrlY2, ctrlX3, ctrlY3, refY1, refY2, refY3);
            if (this._mapBasicApplication.GetGlobalVariable("g_L_Valid").Value == "F")
            {
                this.DialogResult = false;
                MessageBox.Show(Properties.Resources.FinishErrorMsg, Properties.Resources.FinishErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.Close();
                return;
            }
            this._mapBasicApplication.CallMapBasicSubroutine("CallCalc3Unknowns_3", refX1, refY1, refX2, refY2, refX3, refY3, ctrlY1, ctrlY2, ctrlY3);
            if (this._mapBasicApplication.GetGlobalVariable("g_L_Valid").Value == "F")
            {
                this.DialogResult = false;
                MessageBox.Show(Properties.Resources.FinishErrorMsg, Properties.Resources.FinishErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.Close();
                return;
            }
            // The temp path, table name and window id are read before the window is hidden; an
            // empty name and "-1" stand for no selection in either combo box.
            string tempDirectoryPath = this._mapBasicApplication.GetGlobalVariable("TempDirectoryPath").Value;
            string tableName = this.ComboBoxSelectTable.SelectedIndex == -1 ? "" : this.ComboBoxSelectTable.SelectedItem.ToString();
            MyWindowInfo selectedItem = this.ComboBoxSelectMapWindow.SelectedItem as MyWindowInfo;
            string windowId = selectedItem == null ? "-1" : selectedItem.WindowId.ToString();
            this.DialogResult = true;
            this.Hide();
            // FinishExecution runs before Close, and Close raises Closing, which calls CallCleanup
            // and closes the embedded maps.
            this._mapBasicApplication.CallMapBasicSubroutine("FinishExecution", tempDirectoryPath, tableName, windowId);
            this.Close();
        }

        /// <summary>
        /// Return moves focus to the next control, which raises LostFocus on this box, so the typed
        /// value is committed just as on a tab or click away.
        /// </summary>
        private void TBPoint_EnterKey(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || !(e.Source is TextBox source))
                return;
            source.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Each point box commits only when its text differs from the bound property, so after a
        /// drop has already filled both, nothing is rewritten. Otherwise it stores the text and
        /// rewrites that point using the current X and Y pair.
        /// </summary>
        private void TBControlPointX1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlX1Text)
                return;
            this.ControlX1Text = source.Text;
            this.UpdateMapPoints(true, 1, this.ControlX1Text, this.ControlY1Text);
        }

        private void TBControlPointX2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlX2Text)
                return;
            this.ControlX2Text = source.Text;
            this.UpdateMapPoints(true, 2, this.ControlX2Text, this.ControlY2Text);
        }

        private void TBControlPointX3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlX3Text)
                return;
            this.ControlX3Text = source.Text;
            this.UpdateMapPoints(true, 3, this.ControlX3Text, this.ControlY3Text);
        }

        private void TBControlPointY1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlY1Text)
                return;
            this.ControlY1Text = source.Text;
            // An edited Y is sent with the stored X of the same point, and the X handlers do the
            // reverse, so the map point always gets both coordinates.
            this.UpdateMapPoints(true, 1, this.ControlX1Text, this.ControlY1Text);
        }

        private void TBControlPointY2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlY2Text)
                return;
            this.ControlY2Text = source.Text;
            this.UpdateMapPoints(true, 2, this.ControlX2Text, this.ControlY2Text);
        }

        private void TBControlPointY3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.ControlY3Text)
                return;
            this.ControlY3Text = source.Text;
            this.UpdateMapPoints(true, 3, this.ControlX3Text, this.ControlY3Text);
        }

        private void TBRefPointX1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefX1Text)
                return;
            this.RefX1Text = source.Text;
            this.UpdateMapPoints(false, 1, this.RefX1Text, this.RefY1Text);
        }

        private void TBRefPointX2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefX2Text)
                return;
            this.RefX2Text = source.Text;
            this.UpdateMapPoints(false, 2, this.RefX2Text, this.RefY2Text);
        }

        private void TBRefPointX3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefX3Text)
                return;
            this.RefX3Text = source.Text;
            this.UpdateMapPoints(false, 3, this.RefX3Text, this.RefY3Text);
        }

        private void TBRefPointY1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefY1Text)
                return;
            this.RefY1Text = source.Text;
            this.UpdateMapPoints(false, 1, this.RefX1Text, this.RefY1Text);
        }

        private void TBRefPointY2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefY2Text)
                return;
            this.RefY2Text = source.Text;
            this.UpdateMapPoints(false, 2, this.RefX2Text, this.RefY2Text);
        }

        private void TBRefPointY3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.Source is TextBox source) || source.Text == this.RefY3Text)
                return;
            this.RefY3Text = source.Text;
            this.UpdateMapPoints(false, 3, this.RefX3Text, this.RefY3Text);
        }

        /// <summary>
        /// The first flag is the state applied and the other two choose the groups; for example,
        /// (false, true, false) disables only the six control boxes.
        /// </summary>
        private void EnableTextBoxes(bool enable, bool enableControl, bool enableRef)
        {
            if (enableControl)
            {
                this.TBControlPointX1.IsEnabled = enable;
                this.TBControlPointX2.IsEnabled = enable;
                this.TBControlPointX3.IsEnabled = enable;
                this.TBControlPointY1.IsEnabled = enable;
                this.TBControlPointY2.IsEnabled = enable;
                this.TBControlPointY3.IsEnabled = enable;
            }
            if (!enableRef)
                return;
            this.TBRefPointX1.IsEnabled = enable;
            this.TBRefPointX2.IsEnabled = enable;
            this.TBRefPointX3.IsEnabled = enable;
            this.TBRefPointY1.IsEnabled = enable;
            this.TBRefPointY2.IsEnabled = enable;
            this.TBRefPointY3.IsEnabled = enable;
        }

        /// <summary>
        /// Resets every control coordinate to "0", the same as the field defaults, with a
        /// notification for each value that changes.
        /// </summary>
        private void ClearControlTextBoxes()
        {
            this.ControlX1Text = "0";
            this.ControlX2Text = "0";
            this.ControlX3Text = "0";
            this.ControlY1Text = "0";
            this.ControlY2Text = "0";
            this.ControlY3Text = "0";
        }

        private void ClearRefTextBoxes()
        {
            this.RefX1Text = "0";
            this.RefX2Text = "0";
            this.RefX3Text = "0";
            this.RefY1Text = "0";
            this.RefY2Text = "0";
            this.RefY3Text = "0";
        }

        /// <summary>
        /// Only single-row selections in the two point tables are tracked; rows 1 to 3 map to
        /// "C1"–"C3" or "R1"–"R3". The table names are matched case-sensitively, and selection
        /// types other than Single and Cleared are ignored.
        /// </summary>
        private void mapInfoEvents_SelectionChanged(object sender, MapInfo.Types.SelectionChangedEventArgs e)
        {
            if (e.SelectionType == SelectionType.Single)
            {
                switch (e.BaseTable)
                {
                    case "Cntr_Bannus":
                        this._isPointSelected = true;
                        switch (e.RowId)
                        {
                            case 1:
                                this._selectedPoint = "C1";
                                break;
                            case 2:
                                this._selectedPoint = "C2";
                                break;
                            case 3:
                                this._selectedPoint = "C3";
                                break;
                        }
                        break;
                    case "Ref_Bannus":
                        this._isPointSelected = true;
                        switch (e.RowId)
                        {
                            case 1:
                                this._selectedPoint = "R1";
                                break;
                            case 2:
                                this._selectedPoint = "R2";
                                break;
                            case 3:
                                this._selectedPoint = "R3";
                                break;
                        }
                        break;
                }
            }
            else
            {
                if (e.SelectionType != SelectionType.Cleared)
                    return;
                // Clearing lowers the flag but keeps the last point string, which is read only
                // while the flag is true.
                this._isPointSelected = false;
            }
        }

        /// <summary>
        /// This is the only place _frontWindow is set, so a drop belongs to the map the cursor last
        /// passed over. The status text uses four decimals in the current culture, so 12.345678
        /// shows as 12.3457.
        /// </summary>
        private void mapInfoEvents_MapWindowMouseMove(object sender, MouseMoveEventArgs e)
        {
            this.StSelected.Text = e.WindowInfo.Caption;
            this._frontWindow = e.WindowInfo.WindowId;
            this.StX.Text = e.MapCoordinate.X.ToString("F4");
            this.StY.Text = e.MapCoordinate.Y.ToString("F4");
        }

        /// <summary>
        /// Both strings must parse as invariant-culture numbers, or nothing on the map changes.
        /// "12.5" passes while "12,5" fails, even though the text property has already been
        /// updated. The raw strings, not the parsed doubles, go into the MapBasic commands.
        /// </summary>
        private void UpdateMapPoints(bool isControl, int pointNum, string strX, string strY)
        {
            double parsedX, parsedY;
            if (!double.TryParse(strX, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedX)
                || !double.TryParse(strY, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedY))
                return;
            string tableName;
            string pointsFld;
            if (isControl)
            {
                tableName = "cntr_bannus";
                pointsFld = "control_points";
            }
            else
            {
                tableName = "ref_bannus";
                pointsFld = "reference_points";
            }
            this._mapInfoApplication.RunMapBasicCommand("Set map layer 1 editable on", true);
            // The rows whose id matches the point number are pulled into the temporary table temp;
            // a nonzero TableInfo value for temp takes the update branch, and zero takes the
            // insert branch.
            this._mapInfoApplication.RunMapBasicCommand(string.Format("Select * from {0} where id = {1} into temp", tableName, pointNum), true);
            if (Convert.ToUInt32(this._mapInfoApplication.EvalMapBasicCommand("TableInfo(\"temp\",8)")) != 0U)
            {
                this._mapInfoApplication.RunMapBasicCommand(string.Format("update temp set obj = createpoint({0},{1})", strX, strY), true);
            }
            else
            {
                // A new row gets the point number in both the points field and id, so later edits
                // of the same number find it with the id query.
                this._mapInfoApplication.RunMapBasicCommand(string.Format("Insert into temp({0},id,obj) values ({1},{2},createpoint({3},{4}))", pointsFld, pointNum, pointNum, strX, strY), true);
            }
            // Labels are refreshed, editing is turned off and temp is closed on every path, so the
            // next call can create temp again.
            this._mapInfoApplication.RunMapBasicCommand("Set map layer 1 label auto on offset 8", true);
            this._mapInfoApplication.RunMapBasicCommand("Set map layer 1 editable off", true);
            this._mapInfoApplication.RunMapBasicCommand("Close Table Temp", true);
        }

        /// <summary>
        /// Events are unhooked first so no host callback reaches the closing window. Then cleanup
        /// runs with the temp path and the selected table, or "" when none is selected. After that
        /// all three window ids are closed and reset, the select tool is made current, the tools
        /// are unregistered, and the add-in's table list is emptied.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            this._mapInfoEvents.SelectionChanged -= this.mapInfoEvents_SelectionChanged;
            this._mapInfoEvents.MapWindowMouseMove -= this.mapInfoEvents_MapWindowMouseMove;
            this._mapBasicApplication.CallMapBasicSubroutine("CallCleanup", this._mapBasicApplication.GetGlobalVariable("TempDirectoryPath").Value, this.ComboBoxSelectTable.SelectedIndex == -1 ? "" : this.ComboBoxSelectTable.SelectedItem.ToString());
            this._windowId = this.CloseWindow(this._windowId);
            this._referenceWindowId = this.CloseWindow(this._referenceWindowId);
            this._controlWindowId = this.CloseWindow(this._controlWindowId);
            this._mapInfoApplication.SetCurrentCustomTool(MainWindow.SelectToolButton);
            this.DestroyToolButtons();
            this._addIn.OpenTables.Clear();
        }

        /// <summary>
        /// Always returns -1 so callers can close and reset an id in one assignment; an id of -1,
        /// or one the host no longer knows, is simply skipped.
        /// </summary>
        private int CloseWindow(int windowId)
        {
            if (windowId != -1)
            {
                IWindowInfo windowInfo = this._mapInfoApplication.Windows.FromId(windowId);
                if (windowInfo != null)
                    windowInfo.Close(false);
            }
            return -1;
        }

        /// <summary>
        /// A tool whose stored id is 0 is skipped; every other id, including -1, is passed to
        /// UnRegisterCustomTool.
        /// </summary>
        private void DestroyToolButtons()
        {
            if (MainWindow.SelectToolButton != 0)
                this._mapInfoApplication.UnRegisterCustomTool(MainWindow.SelectToolButton);
            if (MainWindow.PanToolButton != 0)
                this._mapInfoApplication.UnRegisterCustomTool(MainWindow.PanToolButton);
            if (MainWindow.ZoomInToolButton != 0)
                this._mapInfoApplication.UnRegisterCustomTool(MainWindow.ZoomInToolButton);
            if (MainWindow.ZoomOutToolButton != 0)
                this._mapInfoApplication.UnRegisterCustomTool(MainWindow.ZoomOutToolButton);
            if (MainWindow.DropPointsToolButton == 0)
                return;
            this._mapInfoApplication.UnRegisterCustomTool(MainWindow.DropPointsToolButton);
        }
    }
}
