using System;
using System.IO;
using WingsOfTheForgottenGods.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WingsOfTheForgottenGods.Tests
{
    /// <summary>
    /// Starts the plugin once per test run, in the example's host, from a fresh settings file.
    /// </summary>
    public sealed class HostFixture
    {
        public Host Host { get; }

        public HostFixture()
        {
            if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
            Host = new Host();
        }

        /// <summary>
        /// Runs the lines as typed into the example and gives back what was printed.
        /// </summary>
        public string Run(params string[] lines)
        {
            StringWriter output = new StringWriter();
            TextWriter previous = Console.Out;
            Console.SetOut(output);
            try { foreach (string line in lines) Host.Run(line); }
            finally { Console.SetOut(previous); }
            return output.ToString();
        }
    }

    [CollectionDefinition("Host")]
    public sealed class HostCollection : ICollectionFixture<HostFixture> { }
}
