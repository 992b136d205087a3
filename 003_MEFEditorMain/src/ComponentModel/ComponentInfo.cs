/*
 * Carries the component description of one type: its full name, exports, imports, self exports,
 * composition points and importing constructor. Each is set once by the constructor and is
 * read-only afterwards.
 */
using System.Linq;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    ///   Implementation of <see cref="IComponentInfo"/> interface that is used for transporting component loaded via cecil definitions.
    /// </summary>
    internal class ComponentInfo : IComponentInfo
    {
        public string FullName { get; private set; }

        public ComponentInfo(string fullName, IEnumerable<ICompositionPoint> compositionPoints, IEnumerable<IExport> exports, IEnumerable<IImport> imports, IEnumerable<IExport> selfExports,  IMethodInfo importingCtor)
        {
            this.ImportingConstructor = importingCtor;
            this.FullName = fullName;

            // The sequences are copied into new arrays, so later changes to the passed collections
            // do not show here. A null exports, imports or selfExports throws at this point. Only
            // compositionPoints is checked, and a null there becomes an empty array.
            this.Exports = exports.ToArray();
            this.Imports = imports.ToArray();
            this.SelfExports = selfExports.ToArray();

            if (compositionPoints == null)
                this.CompositionPoints = new ICompositionPoint[0];
            else
                this.CompositionPoints = compositionPoints.ToArray();
        }
        
        public IExport[] SelfExports { get; private set; }        

        public IImport[] Imports { get; private set; }

        public IExport[] Exports { get; private set; }

        public ICompositionPoint[] CompositionPoints { get; private set; }

        public IMethodInfo ImportingConstructor { get; private set; }       
    }
}
