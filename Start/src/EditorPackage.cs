extern alias VSInterop;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Shell;

using MEFEditor.ExtensionPoints;

using Task = System.Threading.Tasks.Task;
using SDTE = VSInterop::Microsoft.VisualStudio.Shell.Interop.SDTE;
using UIContextGuids80 = VSInterop::Microsoft.VisualStudio.Shell.Interop.UIContextGuids80;

namespace MEFEditor.Start
{
    /// <summary>
    /// The Visual Studio package. It loads when a solution opens, starts the editor with the
    /// extension folder beside this assembly, hands it Visual Studio's DTE, writes the log to an
    /// output pane and shows the editor's tool window.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideToolWindow(typeof(EditorToolWindow))]
    [ProvideToolWindowVisibility(typeof(EditorToolWindow), UIContextGuids80.SolutionExists)]
    [ProvideBindingPath]
    [Guid("d74a084d-2215-4c13-b1d2-75edde51db1d")]
    public sealed class EditorPackage : AsyncPackage
    {
        /// <summary>
        /// The output pane of the editor's log.
        /// </summary>
        private static readonly Guid _outputPane = new Guid("32b5857f-a8ad-4ccb-beba-a2b300f73433");

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            var pane = GetOutputPane(_outputPane, "Composition editor");
            Main.Log.OnLog += (entry) => pane.OutputStringThreadSafe(string.Format("{0}: {1}{2}{3}\n", entry.Level, entry.Message,
                entry.Description == null ? "" : "\n    ", entry.Description));

            // Interpreting exports its definitions before Main composes the extensions.
            Interpreting.Services.Start();
            string folder = Path.GetDirectoryName(typeof(EditorPackage).Assembly.Location);
            Main.Services.Start(Path.Combine(folder, "Extensions"));
            if (Main.Services.TerminationError != null)
                Main.Log.Entry(Main.Services.TerminationError);

            // The DTE is a COM object: the cast asks it for the project's own declaration of the interface.
            var dte = (EnvDTE.DTE)await GetServiceAsync(typeof(SDTE));
            Main.Services.SetDTE(dte);

            await ShowToolWindowAsync(typeof(EditorToolWindow), 0, true, cancellationToken);
        }
    }

    /// <summary>
    /// The tool window that hosts the editor view.
    /// </summary>
    [Guid("a07ec07a-2c76-4265-9f1c-48182deea80f")]
    public sealed class EditorToolWindow : ToolWindowPane
    {
        public EditorToolWindow()
            : base(null)
        {
            Caption = "Composition editor";
            Content = new EditorView();
        }
    }
}
