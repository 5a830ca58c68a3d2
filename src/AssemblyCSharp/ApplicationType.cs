/*
 * Identifies which application or test configuration is running.
 */
using System;

namespace AssemblyCSharp
{
    public enum ApplicationType {
        Ski,
        /// <summary>
        /// The true argument makes any use of Hike a compile error.
        /// </summary>
        [Obsolete("It should not be used", true)]
        Hike,
        VELLENOViewer,
        TordeLor,
        Torlelin,
        AreaLoadTests,
        IntegrationTests,
        Jaldarel,
        AreaRunTests,
        PrisaZo,
    }
}
