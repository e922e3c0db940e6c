using System;
using System.IO;

namespace WingsOfTheForgottenGods.Example
{
    /// <summary>
    /// The start: hosts the plugin and runs the lines read from standard input, or from the file
    /// given as the first argument.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Host host = new Host();
            using TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            for (string line = input.ReadLine(); line != null; line = input.ReadLine()) host.Run(line);
            host.Stop();
        }
    }
}
