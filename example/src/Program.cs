using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using VisualStudioStandIn;

namespace MEFEditor.Example
{
    /// <summary>
    /// The start on this machine. It does what Visual Studio and the editor's tool window do: opens
    /// a folder in the Visual Studio stand-in, starts the editor over the extension folder without
    /// drawings, hands it the stand-in, then prints the components and composition points found
    /// and what each composition point produces.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Ends the process with the start's exit code: the folder watchers that the editor starts
        /// for referenced assemblies would keep Mono's shutdown waiting after a plain return.
        /// </summary>
        public static void Main(string[] args)
        {
            Environment.Exit(start(args));
        }

        private static int start(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("Usage: MEFEditor.Example.exe <solution folder> [<extension folder>]");
                return 2;
            }

            var extensions = args.Length > 1 ? Path.GetFullPath(args[1]) : findExtensionFolder();
            var dte = new StandInDTE(args[0]);
            MEFEditor.Main.Log.OnLog += printEntry;

            // Interpreting exports its definitions before Main composes the extensions.
            Interpreting.Services.Start();
            MEFEditor.Main.Services.Start(extensions);
            if (MEFEditor.Main.Services.TerminationError != null)
            {
                printEntry(MEFEditor.Main.Services.TerminationError);
                return 1;
            }
            MEFEditor.Main.Services.SetDTE(dte);

            // Both lists stay null until the editor has found a component.
            var components = ComponentManager.Components ?? new IType[0];
            var points = ComponentManager.CompositionPoints ?? new ICompositionPointHandler[0];
            Console.WriteLine();
            Console.WriteLine("Components:");
            foreach (IType component in components)
                printComponent(component);

            Console.WriteLine();
            Console.WriteLine("Composition points:");
            foreach (ICompositionPointHandler point in points)
                Console.WriteLine("  " + point.Name);

            foreach (ICompositionPointHandler point in points)
                run(point);
            return 0;
        }

        /// <summary>
        /// The folder that the build fills with the extension assemblies but the drawings: the
        /// nearest <c>bin/ExtensionsNoDrawing</c> above this program.
        /// </summary>
        private static string findExtensionFolder()
        {
            var folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            for (var dir = new DirectoryInfo(folder); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "bin", "ExtensionsNoDrawing");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return Path.Combine(folder, "ExtensionsNoDrawing");
        }

        private static void printEntry(ILogEntry entry)
        {
            Console.WriteLine("[{0}] {1}", entry.Level, entry.Message);
            if (entry.Description != null)
                Console.WriteLine("    " + entry.Description.Replace("\n", "\n    "));
        }

        private static void printComponent(IType component)
        {
            var info = component.ComponentInfo;
            Console.WriteLine("  " + component.FullName);
            foreach (IExport export in info.SelfExports)
                Console.WriteLine("    exports itself as " + export.Contract + meta(export));
            foreach (IExport export in info.Exports)
                Console.WriteLine("    export " + export.Contract + meta(export));
            foreach (IImport import in info.Imports)
                Console.WriteLine("    import{0} {1}", import.AllowMany ? " many" : "", import.Contract);
            if (info.ImportingConstructor != null)
                Console.WriteLine("    importing constructor({0})", string.Join(", ", info.ImportingConstructor.ParametersInfo.Parameters.Select(p => p.Type)));
        }

        private static string meta(IExport export)
        {
            if (export.Meta == null || export.Meta.Data.Count == 0)
                return "";
            return " {" + string.Join(", ", export.Meta.Data.Select(pair => pair.Key + " = " + string.Join("|", pair.Value.Select(value => value.Value)))) + "}";
        }

        /// <summary>
        /// Runs the composition point as the tool window does and prints its instances and error.
        /// </summary>
        private static void run(ICompositionPointHandler point)
        {
            Console.WriteLine();
            Console.WriteLine("Running " + point.Name + ":");
            IExecutionData data = null;
            ILogEntry error = MEFEditor.Main.Tools.ExceptionTools.ExecutingExceptions(() => data = point.Execute(), "executing " + point.Name);
            if (error == null)
                error = data.Error;
            if (data != null)
            {
                foreach (IInstance instance in instancesOf(data))
                    Console.WriteLine("  {0} : {1}", instance.ID, instance.Type.FullName);
                Console.WriteLine("  {0} instances, {1} calls", data.InstanceCount, data.CallCount);
            }
            if (error != null)
            {
                Console.Write("  error: ");
                printEntry(error);
            }
        }

        /// <summary>
        /// The instances that the run explored and those met on the lines of the composition point,
        /// where instances without a drawing (none loads on this machine) are found.
        /// </summary>
        private static IEnumerable<IInstance> instancesOf(IExecutionData data)
        {
            var instances = data.ExploredInstances.ToList();
            var start = instances.FirstOrDefault(instance => instance.IsStartingInstance);
            var scope = start == null || data.EntryMethod == null ? null : data.EntryMethod.GetScopes(start).FirstOrDefault();
            for (var line = scope == null ? null : scope.ScopeStart; line != null; line = line.Next)
                instances.AddRange(line.Borders.OfType<IInstance>());
            return instances.Distinct();
        }
    }
}
