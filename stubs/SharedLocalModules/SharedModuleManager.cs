// Stand-in for the navigation suite's shared local modules: holds the one process-wide simulated
// sounder unit (SounderHandler.cs) in place of the networked unit's handler.
using System;
using Torrimex.Navsuite.SharedLocalModules.Sounder;

namespace Torrimex.Navsuite.SharedLocalModules
{
    /// <summary>Process-wide holder of the shared modules.</summary>
    public static class SharedModuleManager
    {
        private static readonly Lazy<SounderHandler> _sounderHandler =
            new Lazy<SounderHandler>(() => new SounderHandler());

        /// <summary>The one simulated sounder unit, created on first use.</summary>
        public static SounderHandler SounderHandler { get { return _sounderHandler.Value; } }
    }
}
