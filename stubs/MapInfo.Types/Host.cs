// Stand-in for the host part of MapInfo Pro's API (MapInfo Pro itself is not rebuilt): the
// interfaces the add-in calls on the running program, its windows and its MapBasic application.
using System;
using System.AddIn.Contract;
using System.Collections.Generic;
using System.Windows.Input;

namespace MapInfo.Types
{
    public enum WindowType
    {
        Mapper
    }

    public interface IWindowInfo
    {
        WindowType WindowType { get; }
        string Caption { get; }
        int WindowId { get; }
        void Close(bool interactive);
    }

    /// <summary>
    /// The host's open windows, in the order they were opened.
    /// </summary>
    public class WindowList : List<IWindowInfo>
    {
        /// <summary>
        /// Null when no open window has that id.
        /// </summary>
        public IWindowInfo FromId(int windowId)
        {
            return this.Find(w => w.WindowId == windowId);
        }
    }

    public interface IMapInfoPro
    {
        WindowList Windows { get; }
        IntPtr MainHwnd { get; }
        /// <summary>
        /// Registers one of the host's own tools, by its command id; returns the tool id.
        /// </summary>
        int RegisterCustomTool(int commandId, int drawMode, string cursor, bool modifierKeys);
        /// <summary>
        /// Registers a tool that runs command, with commandParameter, on each use; returns the
        /// tool id.
        /// </summary>
        int RegisterCustomTool(IContract command, object commandParameter, int drawMode, string cursor, bool modifierKeys);
        void SetCurrentCustomTool(int toolId);
        void UnRegisterCustomTool(int toolId);
        void RunMapBasicCommand(string command, bool interactive);
        string EvalMapBasicCommand(string expression);
        /// <summary>
        /// Runs a statement that opens a window, kept out of the host's frame; windowId is the new
        /// window's id.
        /// </summary>
        INativeHandleContract CreateUnattachedWindow(string command, out int windowId);
        IMapBasicApplication GetMapBasicApplication(string mbxName);
    }

    public class MapBasicVariable
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// A running MapBasic program (.mbx): its subroutines, functions and globals, by name.
    /// </summary>
    public interface IMapBasicApplication
    {
        void CallMapBasicSubroutine(string name, params string[] arguments);
        string EvaluateMapBasicFunction(string name, params string[] arguments);
        MapBasicVariable GetGlobalVariable(string name);
    }

    public enum SelectionType
    {
        Single,
        Cleared
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionType SelectionType { get; set; }
        public string BaseTable { get; set; }
        public int RowId { get; set; }
    }

    /// <summary>
    /// An ICommand over the two delegates it is given.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }

    public static class CommandAdapters
    {
        /// <summary>
        /// The contract the host's tools take for a command. Host and add-in share one process
        /// here, so the contract forwards to the command and is itself an ICommand.
        /// </summary>
        public static IContract ViewToContractAdapter(ICommand command)
        {
            return new CommandContract(command);
        }

        private class CommandContract : IContract, ICommand
        {
            private readonly ICommand _command;

            public CommandContract(ICommand command)
            {
                this._command = command;
            }

            public event EventHandler CanExecuteChanged
            {
                add { this._command.CanExecuteChanged += value; }
                remove { this._command.CanExecuteChanged -= value; }
            }

            public bool CanExecute(object parameter) => this._command.CanExecute(parameter);
            public void Execute(object parameter) => this._command.Execute(parameter);
            public IContract QueryContract(string contractIdentifier) => contractIdentifier == typeof(IContract).AssemblyQualifiedName ? this : null;
            public int GetRemoteHashCode() => this.GetHashCode();
            public bool RemoteEquals(IContract contract) => ReferenceEquals(this, contract);
            public string RemoteToString() => this._command.ToString();
            public int AcquireLifetimeToken() => 0;
            public void RevokeLifetimeToken(int token) { }
        }
    }
}
