using MapInfo.Events;
using MapInfo.Types;

namespace RegisterVector
{
    /// <summary>
    /// Joins an add-in to MapInfo Pro: the host, the MapBasic application of the add-in's mbx and
    /// the host's events.
    /// </summary>
    public abstract class MapInfoProAddInBase : IMapInfoProAddIn
    {
        public IMapInfoPro MapInfoApplication { get; private set; }
        public IMapInfoEvents MapInfoEvent { get; private set; }
        public IMapBasicApplication ThisApplication { get; set; }

        public virtual void Initialize(IMapInfoPro mapInfoApplication, string mbxname)
        {
            this.MapInfoApplication = mapInfoApplication;
            this.ThisApplication = mapInfoApplication.GetMapBasicApplication(mbxname);
            this.MapInfoEvent = MapInfoEvents.InitializeEvents(mapInfoApplication, this.ThisApplication);
        }

        public virtual void Unload()
        {
        }
    }
}
