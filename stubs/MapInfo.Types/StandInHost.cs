// Stand-in for MapInfo Pro itself, for the tests and the example: an in-memory host that keeps
// the windows its caller opens, hands out tool ids, records the MapBasic it is given and keeps
// the mbx's global variables. It draws nothing and runs no MapBasic.
using MapInfo.Events;
using System;
using System.AddIn.Contract;
using System.Collections.Generic;

namespace MapInfo.Types
{
    public class StandInHost : IMapInfoPro, IMapBasicApplication, IMapInfoEvents
    {
        private readonly Dictionary<string, MapBasicVariable> _globals = new Dictionary<string, MapBasicVariable>();
        private int _lastWindowId;
        private int _lastToolId;

        public WindowList Windows { get; } = new WindowList();
        public IntPtr MainHwnd => IntPtr.Zero;
        /// <summary>
        /// The tool ids handed out and not yet unregistered.
        /// </summary>
        public List<int> Tools { get; } = new List<int>();
        public int CurrentTool { get; private set; }
        /// <summary>
        /// Every statement run and expression evaluated, in order.
        /// </summary>
        public List<string> Commands { get; } = new List<string>();
        /// <summary>
        /// Every subroutine and function called on the mbx, as name(arguments).
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        // Nothing here selects or moves a mouse, so neither event is raised.
#pragma warning disable CS0067
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<MouseMoveEventArgs> MapWindowMouseMove;
#pragma warning restore CS0067

        public IWindowInfo OpenWindow(WindowType windowType, string caption)
        {
            var window = new Window(this, windowType, caption, ++this._lastWindowId);
            this.Windows.Add(window);
            return window;
        }

        public int RegisterCustomTool(int commandId, int drawMode, string cursor, bool modifierKeys)
        {
            this.Tools.Add(++this._lastToolId);
            return this._lastToolId;
        }

        public int RegisterCustomTool(IContract command, object commandParameter, int drawMode, string cursor, bool modifierKeys)
        {
            return this.RegisterCustomTool(0, drawMode, cursor, modifierKeys);
        }

        public void SetCurrentCustomTool(int toolId) => this.CurrentTool = toolId;
        public void UnRegisterCustomTool(int toolId) => this.Tools.Remove(toolId);
        public void RunMapBasicCommand(string command, bool interactive) => this.Commands.Add(command);

        /// <summary>
        /// Records the expression; with no MapBasic to run, its value is empty.
        /// </summary>
        public string EvalMapBasicCommand(string expression)
        {
            this.Commands.Add(expression);
            return "";
        }

        /// <summary>
        /// Opens a map window for command; there is no native window to hand back.
        /// </summary>
        public INativeHandleContract CreateUnattachedWindow(string command, out int windowId)
        {
            this.Commands.Add(command);
            windowId = this.OpenWindow(WindowType.Mapper, command).WindowId;
            return null;
        }

        /// <summary>
        /// The host is its own mbx: one MapBasic application, whatever the name.
        /// </summary>
        public IMapBasicApplication GetMapBasicApplication(string mbxName) => this;

        public void CallMapBasicSubroutine(string name, params string[] arguments)
        {
            this.Calls.Add(name + "(" + string.Join(", ", arguments) + ")");
        }

        public string EvaluateMapBasicFunction(string name, params string[] arguments)
        {
            this.CallMapBasicSubroutine(name, arguments);
            return "";
        }

        public MapBasicVariable GetGlobalVariable(string name)
        {
            if (!this._globals.TryGetValue(name, out var variable))
                this._globals[name] = variable = new MapBasicVariable { Value = "" };
            return variable;
        }

        private class Window : IWindowInfo
        {
            private readonly StandInHost _host;

            public Window(StandInHost host, WindowType windowType, string caption, int windowId)
            {
                this._host = host;
                this.WindowType = windowType;
                this.Caption = caption;
                this.WindowId = windowId;
            }

            public WindowType WindowType { get; }
            public string Caption { get; }
            public int WindowId { get; }
            public void Close(bool interactive) => this._host.Windows.Remove(this);
        }
    }
}
