// Stand-in for BepInEx.Logging.ManualLogSource (plugin loader): prints "[Level  : source] text" lines to standard output.
using System;

namespace BepInEx.Logging
{
    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        // The level is padded to the width of "Warning" so the source names line up.
        private void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ": " + SourceName + "] " + data);
    }
}
