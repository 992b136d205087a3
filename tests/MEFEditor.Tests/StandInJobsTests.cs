/*
 * Each test writes a fresh two-project solution under the temp folder and opens it through the
 * fixture's Dte, then reads what ComponentManager lists or runs. openSolution builds that folder:
 * Lib's source and project file, App's project file and three sources, and the same compiled Lib
 * bytes in both output folders. Lib is compiled once with Roslyn, and every test shares those
 * bytes through a Lazy. The tests share the fixture's main services through the collection, so
 * each one reads ComponentManager's state right after its own OpenFolder call.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;

using EnvDTE;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.TypeSystem.MSIL;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// The jobs that need a solution, run as Visual Studio runs them: a solution of two projects
    /// is opened in the Visual Studio stand-in, whose events load it into the editor. App references
    /// Lib's compiled assembly, and its composition point reads Lib's components from the copy in
    /// App's output folder, both through Mono.Cecil.
    /// </summary>
    [Collection("Main services")]
    public class StandInJobsTests
    {
        /// <summary>
        /// The same text is written as Lib's ILogger.cs and compiled by compileLib into Lib.dll, so
        /// the Lib project and the binary App references declare the same types.
        /// </summary>
        private const string LibSource = @"using System.ComponentModel.Composition;
namespace Lib
{
    public interface ILogger { }

    [Export(typeof(ILogger))]
    [ExportMetadata(""Target"", ""file"")]
    public class FileLogger : ILogger { }
}
";

        /// <summary>
        /// Program is partial: its composition point and import are in Program.cs, and its other
        /// part, read after it, has no component attributes.
        /// </summary>
        private static readonly string[][] AppSources =
        {
            new[] { "Greeter.cs", @"using System.ComponentModel.Composition;
using Lib;
namespace App
{
    [Export]
    [ExportMetadata(""Kind"", ""greeter"")]
    public class Greeter
    {
        public ILogger Logger;

        [Export(""greeting"")]
        public string Greeting = ""hello"";

        [ImportingConstructor]
        public Greeter(ILogger logger)
        {
            Logger = logger;
        }
    }
}
" },
            new[] { "Program.cs", @"using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor;
using Lib;
namespace App
{
    public partial class Program
    {
        [Import]
        public Greeter Greeter;

        [CompositionPoint]
        public void Compose()
        {
            var catalog = new AggregateCatalog(new TypeCatalog(typeof(Greeter)), new AssemblyCatalog(""Lib.dll""));
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }
    }
}
" },
            new[] { "ProgramState.cs", @"namespace App
{
    public partial class Program
    {
        public int Runs;
    }
}
" },
        };

        /// <summary>
        /// Compiled on first use and then reused by every test in the run; Lazy's default
        /// thread-safe mode runs compileLib at most once.
        /// </summary>
        private static readonly Lazy<byte[]> _libAssembly = new Lazy<byte[]>(compileLib);

        private readonly MainServicesFixture _services;

        public StandInJobsTests(MainServicesFixture services)
        {
            _services = services;
        }

        /// <summary>
        /// Writes the solution into a new folder and opens it in the stand-in; returns the folder.
        /// App's project file references the extension points (for the CompositionPoint attribute)
        /// and the Lib.dll in Lib's output folder; App's output folder holds a copy, as a build leaves it.
        /// </summary>
        private string openSolution()
        {
            // A new Guid folder on each call keeps this solution apart from the ones that earlier
            // tests left in the temp folder.
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.StandIn", Guid.NewGuid().ToString("N"));
            // This is the copy that App's project file points to through its HintPath.
            var lib = Path.Combine(folder, "Lib", "bin", "Debug", "net48", "Lib.dll");
            // The loop writes identical bytes to Lib's and App's output folders, so App's output
            // holds its own copy of Lib.dll beside the one it references.
            foreach (var project in new[] { "Lib", "App" })
            {
                var output = Path.Combine(folder, project, "bin", "Debug", "net48");
                Directory.CreateDirectory(output);
                File.WriteAllBytes(Path.Combine(output, "Lib.dll"), _libAssembly.Value);
            }
            File.WriteAllText(Path.Combine(folder, "Lib", "ILogger.cs"), LibSource);
            // An empty string leaves Lib with only the System.ComponentModel.Composition reference
            // that Project always writes.
            File.WriteAllText(Path.Combine(folder, "Lib", "Lib.csproj"), Interpreted.Project(""));
            File.WriteAllText(Path.Combine(folder, "App", "App.csproj"), Interpreted.Project(
                Interpreted.Reference("MEFEditor.ExtensionPoints", new Uri(typeof(IInstance).Assembly.CodeBase).LocalPath) + Interpreted.Reference("Lib", lib)));
            foreach (var source in AppSources)
                File.WriteAllText(Path.Combine(folder, "App", source[0]), source[1]);

            // Opened as the console start opens it, with no synchronization context.
            var context = SynchronizationContext.Current;
            // The caller's context was saved just above, and the finally block restores it, so the
            // runner gets it back even when OpenFolder throws.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                _services.Dte.OpenFolder(folder);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            return folder;
        }

        private static byte[] compileLib()
        {
            // Only two references are needed: the assembly of object and the assembly of
            // ExportAttribute, which covers Export and ExportMetadata in LibSource.
            var compilation = CSharpCompilation.Create("Lib", new[] { CSharpSyntaxTree.ParseText(LibSource) },
                new[] { typeof(object), typeof(ExportAttribute) }.Select(type => MetadataReference.CreateFromFile(type.Assembly.Location)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                // A failed compile fails the test and shows every diagnostic, one per line.
                Assert.True(result.Success, string.Join("\n", result.Diagnostics));
                return stream.ToArray();
            }
        }

        private static IType component(string fullName)
        {
            // Single fails the test when no component, or more than one, has exactly this full
            // name.
            return ComponentManager.Components.Single(type => type.FullName == fullName);
        }

        private static ICompositionPointHandler composePoint()
        {
            // The leading dot limits the match to a name ending in the whole App.Program.Compose()
            // path.
            return ComponentManager.CompositionPoints.Single(point => point.Name.EndsWith(".App.Program.Compose()"));
        }

        private static string[] instanceTypes(IExecutionData data)
        {
            // Sorting makes the comparison independent of the order of exploration, and keeping
            // duplicates lets the editing test count two Greeters.
            return data.ExploredInstances.Select(instance => instance.Type.FullName).OrderBy(name => name).ToArray();
        }

        [Fact]
        public void OpeningASolution_LoadsProjectsWithTheirReferencedAssemblies()
        {
            openSolution();

            // Greeter's assembly is App's; its reference named Lib must be an MSILAssembly, the
            // one read from the Lib.dll file.
            var app = component("App.Greeter").Assembly;
            var lib = Assert.IsType<MSILAssembly>(app.References.Single(assembly => assembly.Name == "Lib"));
            // A type looked up from App resolves into that referenced assembly.
            Assert.Same(lib, app.FindType("Lib.FileLogger").Assembly);
            // The component listed as Lib.FileLogger belongs to a different assembly object, so
            // the Lib project and App's reference to Lib.dll are loaded separately.
            Assert.NotSame(lib, component("Lib.FileLogger").Assembly);
        }

        [Fact]
        public void Components_HaveImportsExportsMetadataAndImportingConstructors()
        {
            openSolution();

            var greeter = component("App.Greeter").ComponentInfo;
            // The class-level Export gives a single self export whose contract is the type's full
            // name, and it carries the Kind metadata.
            var self = Assert.Single(greeter.SelfExports);
            Assert.Equal("App.Greeter", self.Contract);
            Assert.Equal("greeter", self.Meta.Data["Kind"].Single().Value);
            // The Greeting field's Export("greeting") is the one member export.
            Assert.Equal("greeting", Assert.Single(greeter.Exports).Contract);
            Assert.Equal("Lib.ILogger", greeter.ImportingConstructor.ParametersInfo.Parameters.Single().Type);
            // The constructor parameter is Greeter's one import; the ILogger field has no Import
            // attribute, and the import is marked as a prerequisite.
            var ctorImport = Assert.Single(greeter.Imports);
            Assert.Equal("Lib.ILogger", ctorImport.Contract);
            Assert.True(ctorImport.IsPrerequisity);

            // Program stays a component, though its part read last has no component attributes.
            Assert.Equal("App.Greeter", Assert.Single(component("App.Program").ComponentInfo.Imports).Contract);
        }

        [Fact]
        public void CompositionPoints_AreListedExplicitOnesFirst()
        {
            openSolution();

            var names = ComponentManager.CompositionPoints.Select(point => point.Name).ToArray();
            // Compose carries the CompositionPoint attribute and comes first in the list.
            Assert.Same(composePoint(), ComponentManager.CompositionPoints[0]);
            // FileLogger's parameterless constructor is listed even though it has no attribute;
            // Greeter's only constructor takes a logger, and no name containing Greeter is listed.
            Assert.Contains(names, name => name.EndsWith(".Lib.FileLogger.FileLogger()"));
            Assert.DoesNotContain(names, name => name.Contains("Greeter"));
        }

        [Fact]
        public void RunningACompositionPoint_ComposesItsInstances()
        {
            openSolution();

            var data = Interpreted.Execute(composePoint());

            // The names are sorted, so all three types appear once, in alphabetical order; Program
            // is the instance that ComposeParts(this) fills.
            Assert.Equal(new[] { "App.Greeter", "App.Program", "Lib.FileLogger" }, instanceTypes(data));
            Assert.True(data.ExploredInstances.Single(instance => instance.Type.FullName == "App.Program").IsStartingInstance);
            // The logger comes from the assembly catalog, which reads Lib.dll's components.
            Assert.IsType<MSILAssembly>(data.ExploredInstances.Single(instance => instance.Type.FullName == "Lib.FileLogger").Type.Assembly);
        }

        [Fact]
        public void StartupProject_IsTheSolutionsStartupProjectThoughNotTheFirst()
        {
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.StandIn", Guid.NewGuid().ToString("N"));
            foreach (var project in new[] { "A", "B" })
                Directory.CreateDirectory(Path.Combine(folder, project));
            File.WriteAllText(Path.Combine(folder, "A", "A.csproj"), Interpreted.Project(""));
            // Only B gets OutputType Exe, inserted into the PropertyGroup text just before it
            // closes.
            File.WriteAllText(Path.Combine(folder, "B", "B.csproj"), Interpreted.Project("").Replace("</PropertyGroup>", "<OutputType>Exe</OutputType></PropertyGroup>"));
            _services.Dte.OpenFolder(folder);

            // Item is 1-based: A is the first project, yet the startup project is B.
            Assert.Equal("A", _services.Dte.Solution.Projects.Item(1).Name);
            Assert.Equal("B", Main.SourceCodeEnvironment.StartupProject.Name);
        }

        [Fact]
        public void EditingTheSource_InvalidatesTheResultsAndTheRunSeesTheEdit()
        {
            var file = Path.Combine(openSolution(), "App", "Program.cs");
            var point = composePoint();
            var data = Interpreted.Execute(point);
            bool changed = false;
            // The handler is attached after the first run, so only the edit below can set the
            // flag.
            point.Change += () => changed = true;

            // Item(1) is the project that holds Program.cs, that is, App in this solution.
            var item = _services.Dte.Solution.Projects.Item(1).ProjectItems.Cast<ProjectItem>().Single(i => i.Name == "Program.cs");
            item.Open();
            var document = (TextDocument)item.Document.Object();
            var edit = document.CreateEditPoint();
            // EnvDTE absolute offsets start at 1, so adding 1 to the 0-based index puts the edit
            // point just before "container", and the inserted line ends up above ComposeParts.
            edit.MoveToAbsoluteOffset(File.ReadAllText(file).IndexOf("container.ComposeParts(this);") + 1);
            edit.Insert("var second = new Greeter(null);\n");

            Assert.True(changed);
            Assert.True(data.Invalidated);
            // The second run must see the edit: one Greeter comes from the import and one from the
            // inserted constructor call, which makes two.
            var types = instanceTypes(Interpreted.Execute(composePoint()));
            Assert.Equal(2, types.Count(type => type == "App.Greeter"));
        }
    }
}
