// Stand-in for Jotunn (modding library): its plugin id, the Logger name, and the plain network attributes.
using System;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    // Named only by the plugin's `using Logger = Jotunn.Logger;`; inside the plugin the inherited Logger wins.
    public static class Logger
    {
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Patch }
    public enum AdminOnlyStrictness { IfOnServer }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class SynchronizationModeAttribute : Attribute
    {
        public SynchronizationModeAttribute(AdminOnlyStrictness adminOnlyStrictness) { }
    }
}
