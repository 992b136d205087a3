/*
 * Represents one project of the open solution as an assembly whose types come from a TypesManager
 * built for it. Construction puts the assembly in build state and registers a dependency on the
 * project. BuildAssembly must be called afterwards to load references and leave build state. Types
 * the manager builds with component information join a set, removed types leave it, and Components
 * is rebuilt from that set after each change.
 */
using System.Linq;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ChangesHandling;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.TypeSystem.Internals;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.Main.Tools;
using Mono.Cecil;
using VSLangProj;
using EnvDTE;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    /// <summary>
    ///   <see cref="IAssembly"/> interface implementation for assemblies defined in current solution.
    /// </summary>
    internal partial class UsrAssembly : IAssembly
    {
        IAssembly[] _references;
        ReferencesEvents _refEvents;
        EnvDTE.Project _project;

        /// <summary>
        /// Read from the project on each access rather than stored.
        /// </summary>
        public string Name
        {
            get
            {
                return _project.Name;
            }
        }
        public IAssembly[] References { get; private set; }
        public TypesManager TypesManager { get; private set; }
        public IType[] Components { get; private set; }
        /// <summary>
        /// True from construction until BuildAssembly has loaded the references.
        /// </summary>
        public bool InBuildState { get; private set; }
        public IDependency[] Dependencies { get; private set; }        

        public UsrAssembly(EnvDTE.Project project)
        {
            InBuildState = true;
            _project = project;

            Log.Message("Loading project assembly {0}", Name);

            TypesManager = new TypesManager(this, true);
            TypesManager.TypeRemoved += onTypeRemoved;
            TypesManager.TypeBuilded += onTypeBuilded;


            // The project is both owner and target, and this type uses the change catalog. So it
            // fires when DependencyManager reports a change of the project, or when the project is
            // removed and its owned dependencies are fired.
            Dependencies = new IDependency[] { DependencyManager.CreateDependency(project, "Project invalidator", DependencyType.TypeAccessDependency, project) };

            Components = new IType[] { };
        }

        /// <summary>
        ///   Call this method after MEFEditor.Main is loaded to build important stuff that depends on MEFEditor.Main collections.
        /// </summary>
        public void BuildAssembly()
        {
            loadReferences();

            InBuildState = false;
        }
       
        /// <summary>
        /// Any reference change triggers a reload through VSEventManager, with a message naming
        /// this project.
        /// </summary>
        private void onReferenceChange(Reference reference)
        {
            VSEventManager.Reload(string.Format("reference on project {0} has changed", Name));
        }      

        internal void AddTicket(TypeTicket ticket)
        {
            TypesManager.AddTicket(ticket);
        }

        internal void RemoveTicket(string rawname)
        {
            TypesManager.RemoveTicket(rawname);
        }

        /// <summary>
        /// Components is rebuilt only when the removed type was in the set.
        /// </summary>
        private void onTypeRemoved(InternalType type)
        {
            if (_components.Remove(type))
                refreshComponents();
        }


        /// <summary>
        /// Types without component information are ignored, and a type already in the set does not
        /// cause a rebuild.
        /// </summary>
        private void onTypeBuilded(InternalType type)
        {
            if (type.ComponentInfo == null)
                return;

            if (_components.Add(type))
                refreshComponents();
        }

        /// <summary>
        /// A new array is assigned each time, so arrays handed out earlier keep their old contents.
        /// </summary>
        private void refreshComponents()
        {
            this.Components = _components.ToArray();         
        }

        private HashSet<InternalType> _components = new HashSet<InternalType>();

        /// <summary>
        /// Searches only this assembly's own types; FindType instead goes through TypeTools with
        /// this assembly and its manager.
        /// </summary>
        public IType NonRecursiveFindType(string fullname)
        {
            return TypesManager.FindType(fullname);
        }

        public IType FindType(string fullName)
        {            
            
            return TypeTools.FindType(fullName, this, TypesManager);
        }

        public string GetRawname(string signature)
        {
            return TypeTools.GetRawname(signature, this);
        }

        /// <summary>
        /// Like NonRecursiveFindType, this asks only this assembly's own TypesManager, while
        /// GetRawname goes through TypeTools.
        /// </summary>
        public string NonRecursiveGetRawname(string signature)
        {
            return TypesManager.GetRawname(signature);
        }       
    }
}
