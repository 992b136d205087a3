/*
 * The tests run code from the 004_UserExtensions folder, which is found by walking up from the
 * test assembly's folder, through the fixture's Dte. runDiagnostic runs a TestingInEditor
 * composition point and picks the single Diagnostic instance met on its lines. The other tests
 * open a copy of the sources without a project file, or a generated project that uses
 * Diagnostic.cs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using UserExtensions;
using Xunit;

namespace MEFEditor.Tests
{
    /// <summary>
    /// The composition points of TestingInEditor run in the editor, with the Diagnostic type that
    /// UserExtensions defines for it.
    /// </summary>
    [Collection("Main services")]
    public class UserExtensionsTests
    {
        private readonly MainServicesFixture _services;

        public UserExtensionsTests(MainServicesFixture services)
        {
            _services = services;
        }

        private static string userExtensionsFolder()
        {
            var folder = Path.GetDirectoryName(new System.Uri(typeof(UserExtensionsTests).Assembly.CodeBase).LocalPath);
            // The walk climbs one parent at a time; if no ancestor has the folder,
            // GetDirectoryName eventually yields null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(folder, "004_UserExtensions")))
                folder = Path.GetDirectoryName(folder);
            return Path.Combine(folder, "004_UserExtensions");
        }

        /// <summary>
        /// Runs the composition point of 004_UserExtensions, opened where its project file lies,
        /// and gives the one Diagnostic that it created.
        /// </summary>
        private IInstance runDiagnostic(string compositionPoint)
        {
            var data = Interpreted.Run(_services, userExtensionsFolder(), "UserExtensions.TestingInEditor." + compositionPoint + "()");
            // Single fails the test unless the lines of the composition point met exactly one
            // Diagnostic.
            return Interpreted.Instances(data).Single(instance => instance.Type.FullName == typeof(Diagnostic).FullName);
        }

        /// <summary>
        /// A copy of the sources in a folder without a project file lists both composition points.
        /// </summary>
        [Fact]
        public void FolderWithoutProjectFile_ListsBothCompositionPoints()
        {
            var folder = Path.Combine(Path.GetTempPath(), "MEFEditor.Tests.Code", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(userExtensionsFolder(), "src"), "*.cs"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

            _services.Dte.OpenFolder(folder);
            var points = ComponentManager.CompositionPoints.Select(point => point.Name).Where(name => name.Contains(".TestingInEditor."));
            // Only the last segment of each name is compared, in listed order, so the test expects
            // exactly these two points.
            Assert.Equal(new[] { "JoinDisplay()", "MeasureCycle()" }, points.Select(name => name.Substring(name.LastIndexOf('.') + 1)));
        }

        [Fact]
        public void Accept_ReturnsTheCountAcceptedSoFar()
        {
            var folder = Interpreted.WriteProject("using MEFEditor; namespace UserExtensions { class Program { public int Count { get; set; }\n" +
                "[CompositionPoint] void Run() { var diag = new Diagnostic(); diag.Accept(new object()); Count = diag.Accept(new object(), new object()); } } }", out _);
            File.Copy(Path.Combine(userExtensionsFolder(), "src", "Diagnostic.cs"), Path.Combine(folder, "Diagnostic.cs"));

            var data = Interpreted.Run(_services, folder, "UserExtensions.Program.Run()");
            // The value is read from the starting Program instance's data under "_Count".
            Assert.Equal(3, ((IInstance)data.ExploredInstances.Single(i => i.IsStartingInstance).GetData("_Count")).Value);
        }

        [Fact]
        public void JoinDisplay_DiagnosticHoldsBothComponents()
        {
            var instances = (List<IInstance>)runDiagnostic("JoinDisplay").GetData("instances");
            Assert.Equal(new[] { "UserExtensions.TestComp1", "UserExtensions.TestComp2" }, instances.Select(instance => instance.Type.FullName));
        }

        [Fact]
        public void MeasureCycle_DiagnosticMeasuredItsLoop()
        {
            var watch = (Stopwatch)runDiagnostic("MeasureCycle").GetData("watch");
            // The watch must be stopped, and must have counted ticks while the loop ran.
            Assert.False(watch.IsRunning);
            Assert.True(watch.ElapsedTicks > 0);
        }
    }
}
