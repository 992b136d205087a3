using System.Collections.Generic;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    /// Keeps a composition point attribute and gives the arguments it passes to the attributed
    /// method.
    /// </summary>
    internal class CompPointStorage
    {
        private object _attribute;

        /// <summary>
        /// Dependencies of the last Resolve, kept even when it gave no arguments.
        /// </summary>
        public IEnumerable<IDependency> Dependencies { get; private set; }

        public CompPointStorage(object attribute)
        {
            _attribute = attribute;
            Dependencies = new IDependency[0];
        }

        /// <summary>
        /// Interprets the attribute in the context type and returns the arguments it was given,
        /// or null when the attribute cannot be interpreted.
        /// </summary>
        public IInstance[] Resolve(IType contextType)
        {
            IDependency[] dependencies;
            IInstance attribute = AttributeTools.InstanceFromAttribute(contextType, _attribute, out dependencies);
            Dependencies = dependencies;
            if (attribute == null)
                return null;

            return attribute.GetData("Arguments") as IInstance[];
        }
    }
}
