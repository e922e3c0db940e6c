/*
 * Passes log messages to a BepInEx log source set by Init; until Init runs, or after Init with
 * null, every call does nothing.
 */
using BepInEx.Logging;

namespace WingsOfTheForgottenGods.Core
{
    internal static class ModLog
    {
        private static ManualLogSource _source;
        internal static void Init(ManualLogSource source) { _source = source; }
        internal static void Info(string message) => _source?.LogInfo(message);
        internal static void Warning(string message) => _source?.LogWarning(message);
        internal static void Error(string message) => _source?.LogError(message);
    }
}
