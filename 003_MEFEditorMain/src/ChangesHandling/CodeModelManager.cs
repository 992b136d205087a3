/*
 * Keeps a static map from Visual Studio projects to the UsrAssembly loaded for each, and turns
 * newly added type definitions into lazily built type entries in the owning assembly.
 * OnAdd(Project) has to run before elements of that project arrive, because registerTicket finds
 * the assembly through the element's containing project and drops the element with a warning when
 * none is registered. Each added type gets a TypeTicket whose TypeLoader builds the
 * UsrTypeDefinition only when invoked. A dependency is also registered whose callback removes that
 * ticket from the assembly by its raw name.
 */
using EnvDTE;
using EnvDTE80;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.Main.TypeSystem.UsrDefinitions;
using System;
using System.Collections.Generic;

namespace MEFEditor.Main.ChangesHandling
{
    internal static class CodeModelManager
    {
        /// <summary>
        /// Keyed by the DTE Project object; adding the same project again replaces its assembly
        /// rather than failing.
        /// </summary>
        static Dictionary<Project,UsrAssembly> _projects = new Dictionary<Project, UsrAssembly>();

        internal static UsrAssembly GetUsrAssembly(Project project)
        {
            UsrAssembly assembly;
            // TryGetValue leaves assembly null for an unregistered project, so callers receive
            // null instead of an exception.
            _projects.TryGetValue(project, out assembly);
            return assembly;
        }

        internal static UsrAssembly GetUsrAssembly(CodeElement element)
        {
            // Resolves through the element's ProjectItem, so the element must belong to a project
            // item of a project.
            return GetUsrAssembly(element.ProjectItem.ContainingProject);
        }

        internal static IEnumerable<Project> Projects
        {
            // Live view of the keys: enumerating it while OnAdd or Clear changes the map throws
            // InvalidOperationException.
            get { return _projects.Keys; }
        }

        /// <summary>
        /// Handles the adding of elements (for the moment only types)
        /// Note: methods for this events are asynchronous so no CodeElement operation can be executed see MSDN
        /// http://msdn.microsoft.com/de-de/library/envdte80.projectitems_events.itemadded(v=vs.80).aspx
        /// </summary>
        /// <param name="element">Element that should be handled</param>
        public static void OnAdd(CodeElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element cannot be null");

            // Elements that are not type definitions are ignored without any log entry.
            if (element.IsTypeDefinition())
                onTypeDefAdd(element);
        }

        /// <summary>
        /// Registers a project in MEFEditor
        /// </summary>
        /// <param name="project"></param>
        public static void OnAdd(Project project)
        {
            // The assembly is loaded before it is stored, so a failing load leaves any earlier
            // entry for the project in place.
            UsrAssembly assembly = AssemblyLoader.LoadAssembly(project);
            _projects[project] = assembly;
        }

        private static void onTypeDefAdd(CodeElement el)
        {
            // SafeFullname yields null when the name cannot be read; such an element is skipped
            // and only a warning is logged.
            string fullname = el.SafeFullname();
            if (fullname == null)
            {
                Log.Warning("adding class failed on reading its FullName");
                return;
            }

            TypeTicket ticket = createTicket(el, fullname);
            registerTicket(el, ticket);
        }

        private static void registerTicket(CodeElement element, TypeTicket ticket)
        {
            UsrAssembly project = GetUsrAssembly(element);
            if (project == null)
            {
                Log.Warning("Cannot get project for added element {0}", ticket.Rawname);
                return;
            }

            string name = string.Format("Ticket {0} invalidator", ticket.Rawname);
            IDependency dep = DependencyManager.CreateDependency(element, name, DependencyType.zeroStateTime, element);
            // The callback captures the assembly resolved now and the raw name, not the element,
            // so removal goes by name only.
            DependencyManager.Add(delegate() { unRegisterTicket(project, ticket.Rawname); }, dep);

            // The ticket becomes visible in the assembly only after its removal dependency is in
            // place.
            project.AddTicket(ticket);
        }

        private static void unRegisterTicket(UsrAssembly project, string rawname)
        {
            project.RemoveTicket(rawname);
        }

        private static TypeTicket createTicket(CodeElement element, string rawname)
        {
            // The delegate captures the element; createDefinition runs only when the loader
            // invokes it, not when the ticket is built.
            TypeLoader loader = new TypeLoader(delegate { return createDefinition(element); });
            return new TypeTicket(rawname, loader);
        }

        /// <summary>
        /// Creates a Definition for a given CodeElement
        /// Warning: this call is not thread safe
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static ITypeDefinition createDefinition(CodeElement element)
        {
            return new UsrTypeDefinition(element);
        }

        internal static void Clear()
        {
            // Only forgets the project map; dependencies already registered for tickets are left
            // untouched.
            _projects.Clear();
        }
    }
}
