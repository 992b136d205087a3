/*
 * Collects what one method execution produced: an error entry, call and instance counters, the
 * entry method, and the graph of instances found while running. Instances are recorded with
 * ExploreInstance and linked with AddChild and RemoveChild. WithoutParentInstances then reports
 * the explored instances that ended with no parent. It must be read only after all linking is
 * done, because it discards the link map. Invalidator marks the data stale once and releases the
 * dependencies registered under NonPersistDepOwner.
 */
namespace MEFEditor.Main.ObjectModel.Executing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class that represents data, that are result of method execution.
    /// </summary>
    internal class ExecutionData : MEFEditor.ExtensionPoints.IExecutionData
    {
        bool _invalidated = false;
        public bool Invalidated
        {
            get { return _invalidated; }
            private set { _invalidated = value; }
        }

        ExtensionPoints.ILogEntry _error = null;
        public ExtensionPoints.ILogEntry Error
        {
            get { return _error; }
            set { _error = value; }
        }

        int _callCount = 0;
        public int CallCount
        {
            get { return _callCount; }
            set { _callCount = value; }
        }

        int _instanceCount = 0;
        public int InstanceCount
        {
            get { return _instanceCount; }
            set { _instanceCount = value; }
        }

        ExtensionPoints.IInterpretedMethod _entryMethod;
        public ExtensionPoints.IInterpretedMethod EntryMethod
        {
            get { return _entryMethod; }
            internal set { _entryMethod = value; }
        }

        ExtensionPoints.IInstance[] _noParentInstances = null;

        /// <summary>
        /// Keyed by the child instance; each value is the set of that child's current parents. Set
        /// to null on the first read of WithoutParentInstances.
        /// </summary>
        Dictionary<ExtensionPoints.IInstance, HashSet<ExtensionPoints.IInstance>> _parentsToChildren = new Dictionary<ExtensionPoints.IInstance, HashSet<ExtensionPoints.IInstance>>();
        HashSet<ExtensionPoints.IInstance> _explored = new HashSet<ExtensionPoints.IInstance>();

        /// <summary>
        /// A fresh object that serves only as an owner key, so Invalidator can remove exactly the
        /// dependencies registered under it.
        /// </summary>
        public object NonPersistDepOwner = new object();

        #region Instance exploration
        internal void ExploreInstance(ExtensionPoints.IInstance instance)
        {
            // Each instance may be explored once; a second call with the same instance throws
            // NotSupportedException.
            if (_explored.Contains(instance))
                throw new NotSupportedException("instance shouldnt be explored more times");
            _explored.Add(instance);
        }
        internal void AddChild(ExtensionPoints.IInstance parent, ExtensionPoints.IInstance child)
        {
            if (!_parentsToChildren.ContainsKey(child))
                _parentsToChildren[child] = new HashSet<ExtensionPoints.IInstance>();
            _parentsToChildren[child].Add(parent);
        }
        internal void RemoveChild(ExtensionPoints.IInstance parent, ExtensionPoints.IInstance child)
        {
            if (!_parentsToChildren.ContainsKey(child))
                return;
            _parentsToChildren[child].Remove(parent);
        }

        public ExtensionPoints.IInstance[] WithoutParentInstances
        {
            get
            {
                if (_noParentInstances == null)
                {
                    List<ExtensionPoints.IInstance> retList = new List<ExtensionPoints.IInstance>();
                    foreach (ExtensionPoints.IInstance instance in _explored)
                    {
                        // An instance is a root if it never got a parent or all its parents were
                        // removed. Example: explored A, B, C with AddChild(A, B) gives [A, C]; a
                        // RemoveChild(A, B) before this read leaves B's set empty, giving [A, B,
                        // C].
                        if (_parentsToChildren.ContainsKey(instance) && _parentsToChildren[instance].Count > 0)
                            continue;
                        retList.Add(instance);
                    }
                    // The link map is dropped once the roots are cached, so AddChild and
                    // RemoveChild must not be called after this point, and instances explored
                    // later do not appear in the cached array.
                    _parentsToChildren = null;
                    _noParentInstances = retList.ToArray();
                }
                return _noParentInstances;
            }
        }

        public ExtensionPoints.IInstance[] ExploredInstances
        {
            get
            {
                // Returns a new array on every read, in the set's enumeration order.
                return _explored.ToArray();
            }
        }
        #endregion

        internal void Invalidator()
        {
            // Repeated calls return here, so dependencies are removed and logged at most once.
            if (Invalidated)
                return;
            Invalidated = true;
            DependencyHandling.DependencyManager.RemoveOwnerDependencies(NonPersistDepOwner);
            Log.Message("Active dependencies after execution data removing: {0}", DependencyHandling.DependencyManager.DependencyCount);
        }
    }
}
