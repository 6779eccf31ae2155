// Stand-in for the event part of MapInfo Pro's API (MapInfo Pro itself is not rebuilt).
using MapInfo.Types;
using System;
using System.Windows;

namespace MapInfo.Events
{
    public interface IMapInfoEvents
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        event EventHandler<MouseMoveEventArgs> MapWindowMouseMove;
    }

    public class MouseMoveEventArgs : EventArgs
    {
        public IWindowInfo WindowInfo { get; set; }
        /// <summary>
        /// The point under the mouse, in the map window's coordinate system.
        /// </summary>
        public Point MapCoordinate { get; set; }
    }

    public static class MapInfoEvents
    {
        /// <summary>
        /// The host's events for one MapBasic application. The stand-in host raises its own.
        /// </summary>
        public static IMapInfoEvents InitializeEvents(IMapInfoPro mapInfoApplication, IMapBasicApplication mapBasicApplication)
        {
            return (IMapInfoEvents)mapInfoApplication;
        }
    }
}
