using System;
using System.Collections.Generic;
using System.Linq;

using EnvDTE;
using MEFEditor.Main.CacheSystem;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ChangesHandling
{
    /// <summary>
    /// Binds Visual Studio to the type system: loads the open solution and turns solution, project
    /// item and text editor events into changes of the code model, dependencies and components.
    /// </summary>
    internal static class VSEventManager
    {
        private static DTE _dte;

        /// <summary>
        /// The event objects are kept, because Visual Studio stops raising events through an event
        /// object that is no longer referenced.
        /// </summary>
        private static SolutionEvents _solutionEvents;
        private static ProjectItemsEvents _itemsEvents;
        private static TextEditorEvents _textEditorEvents;

        /// <summary>
        /// Element trees of the source files of the loaded projects.
        /// </summary>
        private static Dictionary<ProjectItem, ElementNode> _documents = new Dictionary<ProjectItem, ElementNode>();

        /// <summary>
        /// True while the whole solution is being loaded.
        /// </summary>
        internal static bool IsLoadingSolution { get; private set; }

        /// <summary>
        /// Subscribes to the events of the DTE and loads the solution if one is open.
        /// </summary>
        internal static void SetDTE(DTE dte)
        {
            _dte = dte;
            var events = dte.Events;

            _solutionEvents = events.SolutionEvents;
            _solutionEvents.Opened += onOpened;
            _solutionEvents.AfterClosing += onAfterClosing;
            _solutionEvents.ProjectAdded += onProjectAdded;
            _solutionEvents.ProjectRemoved += onProjectRemoved;

            _itemsEvents = ((EnvDTE80.Events2)events).ProjectItemsEvents;
            _itemsEvents.ItemAdded += onItemAdded;
            _itemsEvents.ItemRemoved += onItemRemoved;

            _textEditorEvents = events[null];
            _textEditorEvents.LineChanged += onLineChanged;

            if (dte.Solution != null && dte.Solution.IsOpen)
                loadSolution();
        }

        /// <summary>
        /// Drops everything loaded and loads the solution again.
        /// </summary>
        internal static void Reload(string reason)
        {
            Log.Message("Reloading type system, because {0}", reason);
            clear();
            if (_dte != null && _dte.Solution != null && _dte.Solution.IsOpen)
                loadSolution();
        }

        /// <summary>
        /// Stops following Visual Studio and drops everything loaded. Safe to call before SetDTE.
        /// </summary>
        internal static void TerminateTypeSystem()
        {
            if (_solutionEvents != null)
            {
                _solutionEvents.Opened -= onOpened;
                _solutionEvents.AfterClosing -= onAfterClosing;
                _solutionEvents.ProjectAdded -= onProjectAdded;
                _solutionEvents.ProjectRemoved -= onProjectRemoved;
                _itemsEvents.ItemAdded -= onItemAdded;
                _itemsEvents.ItemRemoved -= onItemRemoved;
                _textEditorEvents.LineChanged -= onLineChanged;
            }
            _solutionEvents = null;
            _itemsEvents = null;
            _textEditorEvents = null;
            _dte = null;
            clear();
        }

        /// <summary>
        /// Namespaces imported by the using directives in effect at the element.
        /// </summary>
        internal static IEnumerable<string> GetNamespaces(CodeElement element)
        {
            var item = element.ProjectItem;
            if (item == null)
                return new string[0];

            ElementNode root;
            if (!_documents.TryGetValue(item, out root))
                root = ElementNode.Read(item);
            if (root == null)
                return new string[0];

            return root.GetImports(element.SafeFullname() ?? "").ToArray();
        }

        #region Loading

        private static void loadSolution()
        {
            IsLoadingSolution = true;
            try
            {
                foreach (Project project in _dte.Solution.Projects)
                    loadProject(project);
                ComponentManager.FlushChanges();
            }
            finally
            {
                IsLoadingSolution = false;
            }
        }

        /// <summary>
        /// Only projects with references, i.e. C# or VB projects, have a type system; solution
        /// folders and other projects are skipped.
        /// </summary>
        private static void loadProject(Project project)
        {
            if (!(project.Object is VSLangProj.VSProject))
                return;

            if (!handle(() => CodeModelManager.OnAdd(project), "loading project " + project.Name))
                return;
            loadItems(project.ProjectItems);
        }

        private static void loadItems(ProjectItems items)
        {
            if (items == null)
                return;

            foreach (ProjectItem item in items)
            {
                handle(() => loadItem(item), "loading file " + item.Name);
                loadItems(item.ProjectItems);
            }
        }

        private static void loadItem(ProjectItem item)
        {
            var root = ElementNode.Read(item);
            if (root == null)
                return;

            _documents[item] = root;
            foreach (var type in root.Types)
                DependencyManager.OnAdd(type);
        }

        private static void clear()
        {
            _documents.Clear();
            CodeModelManager.Clear();
            DependencyManager.Clear();
            DataCache.Clear();
            ComponentManager.Clear();
        }

        #endregion

        #region Event handlers

        private static void onOpened()
        {
            handle(loadSolution, "loading solution");
        }

        private static void onAfterClosing()
        {
            Log.Message("Solution closed, type system cleared");
            clear();
        }

        private static void onProjectAdded(Project project)
        {
            handle(() =>
            {
                loadProject(project);
                ComponentManager.FlushChanges();
            }, "adding project");
        }

        /// <summary>
        /// Other projects may reference the removed one, so everything is loaded again.
        /// </summary>
        private static void onProjectRemoved(Project project)
        {
            handle(() => Reload(string.Format("project {0} was removed", project.Name)), "removing project");
        }

        private static void onItemAdded(ProjectItem item)
        {
            // Files of projects that are not loaded are not followed.
            if (item.ContainingProject == null || CodeModelManager.GetUsrAssembly(item.ContainingProject) == null)
                return;

            handle(() =>
            {
                loadItem(item);
                ComponentManager.FlushChanges();
            }, "adding file " + item.Name);
        }

        private static void onItemRemoved(ProjectItem item)
        {
            ElementNode root;
            if (!_documents.TryGetValue(item, out root))
                return;

            _documents.Remove(item);
            handle(() => applyChanges(root.RemoveAll()), "removing file");
        }

        private static void onLineChanged(TextPoint startPoint, TextPoint endPoint, int hint)
        {
            handle(() =>
            {
                var textDocument = startPoint.Parent;
                var change = new LineChange(textDocument.Parent, textDocument.EndPoint.AbsoluteCharOffset, startPoint.AbsoluteCharOffset, endPoint.AbsoluteCharOffset);
                onLineChange(change);
            }, "processing text change");
        }

        /// <summary>
        /// The edited file is read again and compared with its last reading.
        /// </summary>
        private static void onLineChange(LineChange change)
        {
            ElementNode root;
            if (change.Item == null || !_documents.TryGetValue(change.Item, out root))
                return;

            var newer = ElementNode.Read(change.Item);
            if (newer == null)
                return;
            applyChanges(root.Update(newer, change.Start, change.End));
        }

        /// <summary>
        /// Removals go first and additions after the changes; the component changes they queue
        /// are processed at the end.
        /// </summary>
        private static void applyChanges(IEnumerable<ElementChange> changes)
        {
            foreach (var change in changes.OrderBy(change => change.Kind))
            {
                Log.Message("Code change: {0}", change);
                var element = change.Node.Element;
                switch (change.Kind)
                {
                    case ChangeKind.removed:
                        DependencyManager.OnRemove(element);
                        break;
                    case ChangeKind.added:
                        DependencyManager.OnAdd(element);
                        break;
                    default:
                        DependencyManager.OnChange(element);
                        break;
                }
            }
            ComponentManager.FlushChanges();
        }

        /// <summary>
        /// Errors of the code model are logged, so that one failing element does not stop the
        /// others or reach Visual Studio. Returns false when the action failed.
        /// </summary>
        private static bool handle(Action action, string description)
        {
            var error = ExceptionTools.CodeModelExceptions(action, description);
            if (error != null)
                Log.Entry(error);
            return error == null;
        }

        #endregion
    }
}
