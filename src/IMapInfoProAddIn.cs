using MapInfo.Types;
using System;

namespace RegisterVector
{
    /// <summary>
    /// The contract an add-in meets: Initialize receives the host and mbx name, Unload releases its
    /// resources, ThisApplication links the MapBasic application.
    /// </summary>
    public interface IMapInfoProAddIn
    {
        /// <remarks>
        ///  Use this function to build your Add-in's data structures, initialize forms, etc
        /// </remarks>
        void Initialize(IMapInfoPro mapInfoApplication, String mbxname);
        /// <remarks>
        ///  Use this function to clean up your object: close forms, set object to null, etc
        /// </remarks>
        void Unload();
        /// <summary>
        ///  A reference to the mapBasic application
        /// </summary>
        IMapBasicApplication ThisApplication { get; set; }
    }
}
