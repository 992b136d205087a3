/*
 * Describes DirectoryCatalog to the interpreter as a runtime type with two constructors: one takes
 * a path, the other a path and a search pattern. Both lead into init, which stores the path, the
 * pattern, the resolved absolute path, any error and the list of created part instances as data on
 * the instance, where DirectoryCatalogDrawing reads them. init also attaches editations for
 * opening the folder and rewriting the constructor arguments. PreloadRoutines offers a static
 * editation that inserts a new catalog.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using Extensions.Interpreting.Editations;
using Microsoft.VisualBasic;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class DirectoryCatalogDefinition : RuntimeTypeDefinition
    {
        public DirectoryCatalogDefinition()
        {
            _rawName = typeof(DirectoryCatalog).FullName;
            _baseType = Tools.ComposablePartCatalog;

            // Constructs
            NativeInvokeInfo NConstructPath = Create(new NativeInstructions(_constructPath), RawName, "string");
            NConstructPath.IsConstructor = true;

            NativeInvokeInfo NConstructPathPattern = Create(new NativeInstructions(_constructPathPattern), RawName, "string", "string");
            NConstructPathPattern.IsConstructor = true;

            // Both native routines are registered under the name DirectoryCatalog and marked as
            // constructors. They differ in their parameter types: one string versus two.
            AddMethod("DirectoryCatalog", NConstructPath);
            AddMethod("DirectoryCatalog", NConstructPathPattern);
        }

        /// <summary>
        /// Rejects a null path through TestNullArg, then uses the default pattern "*.dll". The
        /// result is the constructed instance itself.
        /// </summary>
        internal IInstance _constructPath(IExecInfo info)
        {
            Tools.TestNullArg(0, "path", info);

            IArgumentInfo[] args = info.CallInfo.Arguments;

            string path = args[0].Instance.Value as string;
            string pattern = "*.dll";

            init(path, pattern, info);
            return info.This;
        }
        internal IInstance _constructPathPattern(IExecInfo info)
        {
            Tools.TestNullArg(0, "path", info);
            Tools.TestNullArg(1, "pattern", info);

            IArgumentInfo[] args = info.CallInfo.Arguments;

            string path = args[0].Instance.Value as string;
            string pattern = args[1].Instance.Value as string;

            init(path, pattern, info);
            return info.This;
        }

        /// <summary>
        /// _Parts is stored before it is filled, so the stored reference is the same list that
        /// receives the instances below. Every early return still leaves the path, pattern, full
        /// path and an empty parts list on the instance.
        /// </summary>
        private void init(string path, string pattern, IExecInfo info)
        {
            var parts = new List<IInstance>();

            info.SetData("_Parts", parts);
            info.SetData("_Path", path);
            info.SetData("_Pattern", pattern);

            IEnvironmentInfo e = info.EnvironmentInfo;
            IInstanceCreator factory = info.InstanceCreator;
            string fullPath = path;

            bool processed = false;
            try
            {
                // Resolves path against the environment's CodeBase. Path.Combine returns a rooted
                // path unchanged, so a relative "plugins" becomes CodeBase plus "plugins" while an
                // absolute path stays as given.
                fullPath = Path.GetFullPath(Path.Combine(e.CodeBase, path));
                info.SetFolderDependency(fullPath);
            }
            catch (Exception)
            {
                info.SetData("_Error", "Path is invalid");
                processed = true;
            }

            info.SetData("_FullPath", fullPath);
            // Runs before the early returns, so the path and pattern editations exist even for an
            // invalid path or a missing folder; after an invalid path, _FullPath keeps the raw
            // path.
            setEditations(info);
            
            if (processed)
                return;

            // A missing directory is recorded as an error and produces no parts.
            if (!Directory.Exists(fullPath))
            {
                info.SetData("_Error", "Directory doesn't exist");
                return;
            }
            else
            {
                // We deem this is deterministic function
                // because components themselves may change,
                // but their number will stay the same
                string[] files;
                try
                {
                    files = getFiles(fullPath, pattern);
                }
                catch (Exception ex)
                {
                    // A malformed pattern or an unreadable folder is an error of the catalog.
                    info.SetData("_Error", ex.Message);
                    return;
                }
                foreach (var file in files)
                {
                    // Files that do not load as an assembly are skipped. Each component of a
                    // loaded assembly yields a new instance that becomes both an editation child
                    // of this catalog and an entry in _Parts.
                    IAssembly assem = factory.GetAssembly(file);
                    if (assem == null)
                        continue;

                    foreach (IType comp in assem.Components)
                    {
                        IInstance instance = factory.CreateInstance(comp);

                        info.This.Editations.AddChild(instance);

                        parts.Add(instance);
                    }
                }
            }
        }
        /// <summary>
        /// "Open folder" is offered only when the resolved directory exists. Argument writers are
        /// requested for positions 0 and 1 whichever constructor ran, and each edit is added only
        /// when its writer is non-null. With no call editations, neither edit is added.
        /// </summary>
        private void setEditations(IExecInfo info)
        {
            // Link to folder
            string dir = info.GetData("_FullPath") as string;
            if (Directory.Exists(dir))
            {
                ActionEditation openEdit = new ActionEditation("Open folder", () => openFolder(dir));
                info.This.Editations.AddEditation(openEdit);
            }

            ICallEditations callEns = info.CallInfo.CallEditations;
            if (callEns == null)
                return;

            IWriter path = callEns.ArgumentWriter(0);
            IWriter pattern = callEns.ArgumentWriter(1);

            if (path != null)
                setPathEdit(path, info);
            if (pattern != null)
                setPatternEdit(pattern, info);
        }
        /// <summary>
        /// Any failure to start explorer.exe is caught and ignored, so the editation then does
        /// nothing.
        /// </summary>
        private void openFolder(string path)
        {
            try
            {
                Process.Start("explorer.exe", path);
            }
            catch
            {
            }
        }
        private void setPatternEdit(IWriter patternWriter, IExecInfo info)
        {
            WriteEditation edit = new WriteEditation("Set pattern",
                () => createPattern(patternWriter.Language, info.This),
                patternWriter);
            info.This.Editations.AddEditation(edit);
        }
        private void setPathEdit(IWriter pathWriter, IExecInfo info)
        {
            string startPath = info.GetData("_FullPath") as string;
            WriteEditation edit = new WriteEditation("Set path",
                () => Tools.CreateFolderPath(pathWriter.Language, startPath, info.EnvironmentInfo),
                pathWriter);
            info.This.Editations.AddEditation(edit);
        }
        /// <summary>
        /// The input box is prefilled with the current _Pattern. It returns an empty string on
        /// cancel, which is treated like an empty entry and gives null with no literal. Otherwise
        /// the text becomes a string literal in the writer's language.
        /// </summary>
        private object createPattern(ILanguageDefinition lang, IInstance dirCat)
        {
            string newPattern = Interaction.InputBox("Specify searching pattern for DirectoryCatalog", 
                "Library searching pattern", 
                dirCat.GetData("_Pattern") as string);

            if (newPattern == null || newPattern == "")
                return null;

            return lang.StringLiteral(newPattern);
        }
        /// <summary>
        /// Every returned path is upper-cased with the invariant culture before it reaches
        /// GetAssembly. Exceptions from Directory.GetFiles propagate to init, which records them as
        /// _Error.
        /// </summary>
        private string[] getFiles(string fullPath, string pattern)
        {
            string[] files = Directory.GetFiles(fullPath, pattern);

            return Array.ConvertAll(files,
                file => file.ToUpperInvariant());
        }

        /// <summary>
        /// Adds an "Add DirectoryCatalog" static editation whose single constructor argument is a
        /// folder path from CreateFolderPath with no start path, then returns true.
        /// </summary>
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            connector.AddStaticEditation("Add DirectoryCatalog",
                (t, lang) => new object[] { Tools.CreateFolderPath(lang, null, connector.EnvironmentInfo) });

            return true;
        }
    }
}
