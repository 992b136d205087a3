using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using MEFEditor.ExtensionPoints;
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

        /// <summary>
        /// Runs the composition point of 004_UserExtensions, opened where its project file lies,
        /// and gives the one Diagnostic that it created.
        /// </summary>
        private IInstance runDiagnostic(string compositionPoint)
        {
            var folder = Path.GetDirectoryName(new System.Uri(typeof(UserExtensionsTests).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(folder, "004_UserExtensions")))
                folder = Path.GetDirectoryName(folder);

            var data = Interpreted.Run(_services, Path.Combine(folder, "004_UserExtensions"), "UserExtensions.TestingInEditor." + compositionPoint + "()");
            return Interpreted.Instances(data).Single(instance => instance.Type.FullName == typeof(Diagnostic).FullName);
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
            Assert.False(watch.IsRunning);
            Assert.True(watch.ElapsedTicks > 0);
        }
    }
}
