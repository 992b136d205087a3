using System.Collections.Generic;

using EnvDTE;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    /// Keeps a constructor marked as importing constructor and gives an import for each of its
    /// parameters.
    /// </summary>
    internal class ImportingCtorStorage
    {
        private CodeFunction _constructor;

        /// <summary>
        /// Dependencies of the last Resolve.
        /// </summary>
        public IEnumerable<IDependency> Dependencies { get; private set; }

        public ImportingCtorStorage(CodeFunction constructor)
        {
            _constructor = constructor;
            Dependencies = new IDependency[0];
        }

        /// <summary>
        /// Every parameter is an import: an [Import] or [ImportMany] on it sets the details,
        /// otherwise the parameter type is the contract. Parameters whose import cannot be
        /// resolved are left out.
        /// </summary>
        public IImport[] Resolve(IType contextType, IMethodInfo ctor)
        {
            var imports = new List<IImport>();
            var dependencies = new List<IDependency>();
            foreach (CodeParameter parameter in _constructor.Parameters)
            {
                var element = (CodeElement)parameter;
                var attributed = ComponentTools.GetImports(element);
                var storage = attributed.Length > 0 ? (ImpStorage)attributed[0] : new ImpStorage(null, element.GetContextType());

                IImport import = storage.ResolveCtorImport(contextType, ctor);
                dependencies.AddRange(storage.Dependencies);
                if (import != null)
                    imports.Add(import);
            }
            Dependencies = dependencies;
            return imports.ToArray();
        }
    }
}
