/*
 * Tracks which parts of the program depend on code-model objects and runs their handlers when
 * those objects change, are added or are removed. CreateDependency files a dependency in one of
 * four catalogs, chosen by its type and keyed by its target object. Add then ties a handler to one
 * or more dependencies through a group. OnChange, OnAdd and OnRemove look the object up in the
 * matching catalogs, take the dependency out and fire it. Firing a dependency fires its groups, so
 * each handler runs once, when the first of its dependencies fires. Firing is one-shot, and
 * further notice needs a new dependency.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using EnvDTE;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.ChangesHandling;

namespace MEFEditor.Main.DependencyHandling
{
    /// <summary>
    ///   Static class used for bullding dependencies on change, namely it catches "on change" events and uses dependencies to notify parts of program.
    /// </summary>
    internal static class DependencyManager
    {
        /// <summary>
        /// Replaces the catalogs without firing anything, so handlers still waiting on the old
        /// dependencies are never called.
        /// </summary>
        internal static void Clear()
        {
            _bodyChangeDeps = new DependencyCatalog();
            _changeDeps = new DependencyCatalog();
            _allDeps = new DependencyCatalog();
            _removeDeps = new DependencyCatalog();
        }

        /// <summary>
        /// Binds one handler to several dependencies; whichever fires first runs the handler, and
        /// the group detaches from the others so it cannot run a second time.
        /// </summary>
        private class DependencyGroup
        {
            private IEnumerable<Dependency> _group;
            private Action _groupHandler;

            public DependencyGroup(IEnumerable<Dependency> group, Action handler)
            {
                if (handler == null)
                    throw new ArgumentNullException("handler");

                _group = group;
                _groupHandler = handler;
            }

            /// <summary>
            /// A null _group marks the group as already fired, so a repeated call returns at once.
            /// The group leaves every member before its handler runs, so dependencies that fire
            /// later no longer reach it.
            /// </summary>
            public void Fire()
            {
                if (_group == null)
                    return;

                foreach (var item in _group)
                    item.RemoveGroup(this);
                _group = null;

                _groupHandler();
                _groupHandler = null;
            }
        }

        /// <summary>
        /// One watched target within one catalog; it stays valid until it fires once and holds the
        /// groups waiting on it.
        /// </summary>
        private class Dependency : IDependency
        {
            public bool IsValid { get; private set; }
            public readonly DependencyType DependencyType;
            public readonly object DependencyTarget;
            public readonly object Owner;
            private string _description;
            private HashSet<DependencyGroup> _groups = new HashSet<DependencyGroup>();

            public Dependency(object owner, string description, DependencyType dependencyType, object dependencyTarget)
            {
                if (dependencyTarget == null)
                    throw new ArgumentNullException("dependencyTarget");

                Owner = owner;
                IsValid = true;
                DependencyType = dependencyType;
                DependencyTarget = dependencyTarget;

                _description = description;
            }

            /// <summary>
            /// The dependency becomes invalid first, so a second Fire throws and AddGroup refuses
            /// new groups. The group set is copied and then set to null, so each group's
            /// RemoveGroup call back on this dependency returns early instead of changing the set
            /// being walked.
            /// </summary>
            public void Fire(bool logMessage)
            {
                if (this.IsValid == false)
                    throw new NotSupportedException("Cant fire dependency object multiple times");

                deactivate();
                
                if (logMessage)
                    Log.Message("Firing {0}", this);

                var groups = _groups.ToArray();
                _groups.Clear();
                _groups = null;

                foreach (var item in groups)
                {
                    item.Fire();
                }
            }

            /// <summary>
            /// Refuses a fired dependency, which is why catalogs take a target out before firing
            /// it: CreateDependency then cannot hand the fired one out again.
            /// </summary>
            public void AddGroup(DependencyGroup group)
            {
                if (this.IsValid == false)
                    throw new NotSupportedException("Cant add group to inactive dependency");

                if (group == null)
                    throw new ArgumentNullException("group");

                _groups.Add(group);
            }

            public void RemoveGroup(DependencyGroup group)
            {
                if (_groups == null)
                    return;

                _groups.Remove(group);
            }

            private void deactivate()
            {
                IsValid = false;
            }

            public override string ToString()
            {
                return string.Format("Dependency({0}): {1}", DependencyType, _description);
            }
        }

        /// <summary>
        /// Indexes dependencies by owner and by target. Each target maps to at most one dependency,
        /// because the target dictionary's Add throws on a duplicate key and CreateDependency
        /// reuses an existing entry instead.
        /// </summary>
        private class DependencyCatalog
        {
            private MultiDictionary<object, Dependency> _ownerToDeps = new MultiDictionary<object, Dependency>();
            private Dictionary<object, Dependency> _depObjs = new Dictionary<object, Dependency>();

            public void Add(Dependency dependency)
            {
                _ownerToDeps.Add(dependency.Owner, dependency);
                _depObjs.Add(dependency.DependencyTarget, dependency);
            }

            public Dependency Get(object targetObject)
            {
                Dependency result;
                _depObjs.TryGetValue(targetObject, out result);

                return result;
            }

            /// <summary>
            /// Only the target index is changed; the owner index still lists the dependency, and
            /// RemoveOwnersDependencies skips it later if it has fired.
            /// </summary>
            public void Remove(object target)
            {
                _depObjs.Remove(target);
            }

            /// <summary>
            /// Every target is taken out of the index before anything fires, so handlers that
            /// register again during firing get fresh dependencies. Only dependencies still valid
            /// are fired, without a log message, since some may already have fired through their
            /// target.
            /// </summary>
            public void RemoveOwnersDependencies(object owner)
            {
                var dependencies = _ownerToDeps.Get(owner);
                if (dependencies == null)
                    return;

                _ownerToDeps.Remove(owner);

                Dependency dep;
                foreach (var item in dependencies)
                {
                    dep = item;
                    _depObjs.Remove(dep.DependencyTarget);
                }

                foreach (var item in dependencies)
                {
                    dep = item;
                    if (dep.IsValid)
                        dep.Fire(false);
                }
            }

            public int Count
            {
                get
                {
                    return _depObjs.Count;
                }
            }

            /// <summary>
            /// Returns a snapshot of the target-to-dependency pairs, typed only as object.
            /// </summary>
            internal object ToArray()
            {
                return _depObjs.ToArray();
            }
        }

        private static DependencyCatalog _bodyChangeDeps = new DependencyCatalog();
        private static DependencyCatalog _changeDeps = new DependencyCatalog();
        private static DependencyCatalog _allDeps = new DependencyCatalog();
        private static DependencyCatalog _removeDeps = new DependencyCatalog();
        
        /// <summary>
        /// Types sharing a catalog share targets. For example, a target registered as Declaration
        /// is returned by CreateDependency for a File request too. An unlisted type throws.
        /// </summary>
        private static DependencyCatalog getCatalog(DependencyType type)
        {
            switch (type)
            {
                case DependencyType.AllChanges:
                case DependencyType.None:
                case DependencyType.Declaration:
                case DependencyType.Extension:
                case DependencyType.File:
                    return _allDeps;
                case DependencyType.TypeAccessDependency:
                case DependencyType.RequiredByPosition:
                    return _changeDeps;
                case DependencyType.BodyChanges:
                    return _bodyChangeDeps;
                case DependencyType.Remove:
                case DependencyType.zeroStateTime:
                    return _removeDeps;
            }

            throw new NotSupportedException("given dependency type is not supported");
        }

        /// <summary>
        /// An attribute owner is replaced by its parent, so removing that element also fires
        /// dependencies created for its attributes. An existing dependency for the target is
        /// returned unchanged, keeping its first owner, description and type.
        /// </summary>
        public static IDependency CreateDependency(object owner, string description, DependencyType type, object dependencyTarget)
        {
            if (owner is CodeAttribute)
                owner = (owner as CodeAttribute).Parent;

            var catalog = getCatalog(type);
            var dep = catalog.Get(dependencyTarget);

            if (dep != null)
                return dep;

            dep = new Dependency(owner, description, type, dependencyTarget);
            catalog.Add(dep);

            return dep;
        }

        /// <summary>
        /// A null array returns quietly. Any item not made by CreateDependency throws
        /// NotSupportedException. A null handler throws only after that check. With no dependencies
        /// nothing is registered and the handler never runs. A dependency that has already fired
        /// makes AddGroup throw.
        /// </summary>
        public static void Add(Action handler, params IDependency[] dependencies)
        {
            if (dependencies == null)
                return;

            List<Dependency> stored = new List<Dependency>();
            foreach (var item in dependencies)
            {
                var dep = item as Dependency;
                if (dep == null)
                    throw new NotSupportedException("Given dependency has unsupported type");

                stored.Add(dep);
            }

            if (handler == null)
                throw new ArgumentNullException("handler");

            if (stored.Count == 0)
                return;            

            var group = new DependencyGroup(stored, handler);

            foreach (var item in stored)
            {
                var dep = item as Dependency;
                dep.AddGroup(group);
            }
        }

        private static void checkDep(DependencyCatalog catalog, object target)
        {
            var body = catalog.Get(target);
            if (body == null)
                return;
            catalog.Remove(target);

            body.Fire(true);
        }

        /// <summary>
        /// Example: a changed method element checks the body-change and all-changes catalogs. A
        /// changed class, or a project, checks the change catalog in place of the body-change one.
        /// Code elements are then passed on to ComponentManager.
        /// </summary>
        internal static void OnChange(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            var el = obj as CodeElement;
            if ((el != null) && (el.Kind == vsCMElement.vsCMElementFunction))
                checkDep(_bodyChangeDeps, obj);
            else
                checkDep(_changeDeps, obj);

            checkDep(_allDeps, obj);

            if (el != null)
                ComponentManager.OnChange(el);
        }

        /// <summary>
        /// Body and change dependencies on the removed object are dropped unfired, while its remove
        /// and all-changes ones fire. After that, every dependency the object owns fires in all
        /// four catalogs.
        /// </summary>
        internal static void OnRemove(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            _bodyChangeDeps.Remove(obj);
            _changeDeps.Remove(obj);
            checkDep(_removeDeps, obj);
            checkDep(_allDeps, obj);
            
            RemoveOwnerDependencies(obj);            
        }

        /// <summary>
        /// Code elements reach the code model and the component manager before any all-changes
        /// dependency on the object fires.
        /// </summary>
        internal static void OnAdd(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (obj is CodeElement)
            {
                var el = obj as CodeElement;
                CodeModelManager.OnAdd(el);
                ComponentManager.OnAdd(el);                
            }

            checkDep(_allDeps, obj);
        }

        internal static void RemoveOwnerDependencies(object owner)
        {
            _bodyChangeDeps.RemoveOwnersDependencies(owner);
            _changeDeps.RemoveOwnersDependencies(owner);
            _removeDeps.RemoveOwnersDependencies(owner);            
            _allDeps.RemoveOwnersDependencies(owner);
        }


        /// <summary>
        /// Counts targets in the four catalogs; dependencies left only in an owner index are not
        /// included.
        /// </summary>
        public static int DependencyCount
        {
            get
            {
                var result = _bodyChangeDeps.Count;
                result += _changeDeps.Count;
                result += _removeDeps.Count;
                result += _allDeps.Count;

                return result;
            }
        }
    }
}
