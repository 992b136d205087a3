using System.Collections.Generic;
using System.IO;

using MEFEditor.ExtensionPoints;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// Starts the editor once for all tests, as a host does: the interpreting definitions are
    /// exported first, then the main services start over an extension folder.
    /// </summary>
    public class MainServicesFixture
    {
        /// <summary>
        /// What the start logged, before any test ran.
        /// </summary>
        public readonly ILogEntry[] StartEntries;

        public MainServicesFixture()
        {
            var entries = new List<ILogEntry>();
            Main.LogEvent collect = entries.Add;
            Main.Log.OnLog += collect;

            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.Extensions");
            Directory.CreateDirectory(folder);

            Interpreting.Services.Start();
            Main.Services.Start(folder);

            Main.Log.OnLog -= collect;
            StartEntries = entries.ToArray();
        }
    }

    [CollectionDefinition("Main services")]
    public class MainServicesCollection : ICollectionFixture<MainServicesFixture>
    {
    }
}
