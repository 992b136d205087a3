using System.Collections.Generic;

using MEFEditor.ExtensionPoints;
using VSLangProj;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    /// <summary>
    /// References of a project assembly: loaded when the assembly is built, and watched, because a
    /// changed reference changes how every type of the project resolves.
    /// </summary>
    internal partial class UsrAssembly
    {
        private void loadReferences()
        {
            var project = (VSProject)_project.Object;

            var references = new List<IAssembly>();
            foreach (Reference reference in project.References)
            {
                var assembly = AssemblyLoader.LoadAssembly(reference);
                if (assembly != null)
                    references.Add(assembly);
            }
            References = _references = references.ToArray();

            _refEvents = project.Events.ReferencesEvents;
            _refEvents.ReferenceAdded += onReferenceChange;
            _refEvents.ReferenceRemoved += onReferenceChange;
        }
    }
}
