using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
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

    /// <summary>
    /// Runs composition points of C# code opened in the Visual Studio stand-in.
    /// </summary>
    internal static class Interpreted
    {
        /// <summary>
        /// Writes the source into a new project folder whose project references the extension
        /// points (for the CompositionPoint attribute).
        /// </summary>
        public static string WriteProject(string source, out string file)
        {
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.Code", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var extensionPoints = new Uri(typeof(IInstance).Assembly.CodeBase).LocalPath;
            File.WriteAllText(Path.Combine(folder, "Sample.csproj"), Project(Reference("MEFEditor.ExtensionPoints", extensionPoints)));
            file = Path.Combine(folder, "Program.cs");
            File.WriteAllText(file, source);
            return folder;
        }

        /// <summary>
        /// A net48 project file that references System.ComponentModel.Composition and the given
        /// references.
        /// </summary>
        public static string Project(string references)
        {
            return "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup><TargetFramework>net48</TargetFramework></PropertyGroup>\n" +
                "  <ItemGroup>\n    <Reference Include=\"System.ComponentModel.Composition\" />\n" + references + "  </ItemGroup>\n</Project>\n";
        }

        /// <summary>
        /// A reference of a project file to the assembly at the path.
        /// </summary>
        public static string Reference(string name, string path)
        {
            return "    <Reference Include=\"" + name + "\"><HintPath>" + path + "</HintPath></Reference>\n";
        }

        /// <summary>
        /// Opens the folder in the stand-in and runs the composition point of the given name.
        /// </summary>
        public static IExecutionData Run(MainServicesFixture services, string folder, string compositionPoint)
        {
            services.Dte.OpenFolder(folder);
            return Execute(ComponentManager.CompositionPoints.Single(p => p.Name.EndsWith("." + compositionPoint)));
        }

        /// <summary>
        /// Runs the composition point, which must end without an error.
        /// </summary>
        public static IExecutionData Execute(ICompositionPointHandler point)
        {
            var data = point.Execute();
            Assert.True(data.Error == null, data.Error == null ? null : data.Error.Message + ": " + data.Error.Description);
            return data;
        }

        /// <summary>
        /// Every instance that a line of the composition point met, in the order of the lines.
        /// </summary>
        public static IEnumerable<IInstance> Instances(IExecutionData data)
        {
            var start = data.ExploredInstances.Single(instance => instance.IsStartingInstance);
            var instances = new List<IInstance>();
            for (var line = data.EntryMethod.GetScopes(start).Single().ScopeStart; line != null; line = line.Next)
                instances.AddRange(line.Borders.OfType<IInstance>());
            return instances.Distinct();
        }

        /// <summary>
        /// The transformation that edits start from: nothing is changed yet.
        /// </summary>
        public class Unchanged : IEditTransformation
        {
            public IPosition Map(IPosition position)
            {
                return position;
            }

            public IInterpretedLine Map(IInterpretedLine line)
            {
                return line;
            }
        }
    }
}
