/*
 * Copies a MapInfo window's caption and id once, in the constructor. ToString returns the caption,
 * so controls that list these objects show the caption.
 */
using MapInfo.Types;

namespace RegisterVector
{
    public class MyWindowInfo
    {
        private readonly string _caption;
        private readonly int _windowid;

        public string Caption { get { return _caption; } }
        public int WindowId { get { return _windowid; } }

        public MyWindowInfo(IWindowInfo wi)
        {
            _caption = wi.Caption;
            _windowid = wi.WindowId;
        }
        public override string ToString()
        {
            return _caption;
        }
    }
}
