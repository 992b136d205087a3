using System;
using System.Collections.Generic;
using System.IO;

using MEFEditor.ExtensionPoints;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// Starts the editor once for all tests, as a host does: the interpreting definitions are
    /// exported first, then the main services start over an extension folder with Extensions and
    /// UserExtensions, and get the Visual Studio stand-in.
    /// </summary>
    public class MainServicesFixture
    {
        /// <summary>
        /// What the start logged, before any test ran.
        /// </summary>
        public readonly ILogEntry[] StartEntries;

        /// <summary>
        /// The Visual Studio stand-in that the editor was given; tests open their folders in it.
        /// </summary>
        public readonly VisualStudioStandIn.StandInDTE Dte = new VisualStudioStandIn.StandInDTE();

        public MainServicesFixture()
        {
            var entries = new List<ILogEntry>();
            Main.LogEvent collect = entries.Add;
            Main.Log.OnLog += collect;

            // The extension folder holds only the extension assemblies: the other assemblies beside
            // the tests (Interpreting above all) would register their definitions a second time.
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.Extensions");
            Directory.CreateDirectory(folder);
            var output = Path.GetDirectoryName(new Uri(typeof(MainServicesFixture).Assembly.CodeBase).LocalPath);
            foreach (var extension in new[] { "Extensions.dll", "UserExtensions.dll" })
                File.Copy(Path.Combine(output, extension), Path.Combine(folder, extension), true);

            Interpreting.Services.Start();
            Main.Services.Start(folder);
            Main.Services.SetDTE(Dte);

            Main.Log.OnLog -= collect;
            StartEntries = entries.ToArray();
        }
    }

    [CollectionDefinition("Main services")]
    public class MainServicesCollection : ICollectionFixture<MainServicesFixture>
    {
    }
}
