// Stands in for Windows: where the stand-in Windows keeps its state (registry, event logs).
using System;
using System.IO;

namespace WindowsStandIn
{
    internal static class StandInRoot
    {
        /// <summary>
        /// $WINDOWS_STANDIN_ROOT, else &lt;temp&gt;/windows-standin; read on each use.
        /// </summary>
        internal static string Path
        {
            get
            {
                string? root = Environment.GetEnvironmentVariable("WINDOWS_STANDIN_ROOT");
                return string.IsNullOrEmpty(root) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "windows-standin") : root;
            }
        }
    }
}
