using GameHost;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SortingMod.Tests
{
    /// <summary>Loads the mod folder once through the host's loader, as the start does; each test gets a new map.</summary>
    public abstract class ModTest
    {
        protected static readonly string BootLog = Boot();

        protected ModTest()
        {
            Host.NewMap();
            // The open row is keyed by the stockpile's hash code, which a new stockpile may reuse.
            UI.FilterRowHelper.ExpandedKey = null;
        }

        private static string Boot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { Host.LoadMod(root); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>Runs host commands, as typed at the start, and gives what the last one printed.</summary>
        protected static string Run(params string[] commands) => commands.Select(Host.Run).ToList().Last();
    }
}
