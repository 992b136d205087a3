/*
 * Indexes each instance to the interpreted methods in which it appeared; InstanceAppeared fills
 * the index and GetMethods reads it. A set per instance drops repeated reports for the same
 * method. An unknown instance yields an empty array, and each call returns a new array.
 */
using MEFEditor.ExtensionPoints;
using System.Linq;
using System.Collections.Generic;
using MEFEditor.Main.TypeSystem;

namespace MEFEditor.Main.Interpreting
{
    class InterpretingInfo : IInterpretingInfo
    {
        /// <summary>
        /// Caches
        /// </summary>
        private Dictionary<IInstance, HashSet<IInterpretedMethod>> _methods =
            new Dictionary<IInstance, HashSet<IInterpretedMethod>>();


        public IInterpretedMethod[] GetMethods(IInstance instance)
        {
            HashSet<IInterpretedMethod> set;
            if (_methods.TryGetValue(instance, out set))
                return set.ToArray();
            else
                return new IInterpretedMethod[0];
        }

        public void InstanceAppeared(IInstance instance, IInterpretedMethod method)
        {
            // Creates the set on the first report for an instance.
            if (!_methods.ContainsKey(instance))
                _methods[instance] = new HashSet<IInterpretedMethod>();

            _methods[instance].Add(method);
        }
    }
}
