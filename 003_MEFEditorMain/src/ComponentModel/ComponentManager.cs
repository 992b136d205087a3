using System.Linq;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using EnvDTE;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.ChangesHandling;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem.UsrDefinitions;
using System;
using System.Diagnostics;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    ///   Primary class of component model, this class maintains loaded components and set of compisition points posessed by them.
    /// </summary>
    public static class ComponentManager
    {
        private static List<CompositionPointHandler> _handlers = new List<CompositionPointHandler>();
        private static Dictionary<string, IType> _comps = new Dictionary<string, IType>();

        /// <summary>
        /// Event be raised when set of composition points has changed.
        /// </summary>
        public static event Action ComponentChange;

        /// <summary>
        ///   Current set of loaded composition points.
        /// </summary>
        public static ICompositionPointHandler[] CompositionPoints { get; private set; }

        /// <summary>
        ///   Current set of loaded components.
        /// </summary>
        public static IType[] Components { get; private set; }

        private static void refreshComponents()
        {

            _handlers.Clear();

            List<IType> comps = new List<IType>();

            foreach (var comp in _comps.Values)
            {
                // Types whose ComponentInfo has disappeared stay in _comps but are left out of the
                // published arrays.
                if (comp.ComponentInfo == null)
                    continue;

                comps.Add(comp);
                foreach (var compositionPoint in comp.ComponentInfo.CompositionPoints)
                    _handlers.Add(new CompositionPointHandler(comp, compositionPoint));
            }

            // The order of handlers depends on CompositionPointHandler's comparison; it is not the
            // order of _comps.
            _handlers.Sort();

            Components = comps.ToArray();
            CompositionPoints = _handlers.ToArray();

            if (ComponentChange != null)
                ComponentChange();
        }

        internal static void Clear()
        {
            _comps.Clear();
            _changesQueue.Clear();

            refreshComponents();
        }
        
        internal static void OnChange(CodeElement el)
        {
            // Only type definitions are queued. They are processed later in FlushChanges instead
            // of immediately.
            if (el.IsTypeDefinition())            
                _changesQueue.Add(el);           
        }

        private static void onChange(CodeElement el)
        {
            string fullname = el.SafeFullname();
            if (fullname == null)
                return;

            if (isComponent(el))
            {
                // A type already registered keeps its entry. Updates to it come through the
                // fullname dependency instead.
                if (_comps.ContainsKey(fullname))
                    return;

                UsrAssembly assembly = CodeModelManager.GetUsrAssembly(el);
                var type = assembly.FindType(el.FullName);

                if (type != null)
                    _comps[fullname] = type;

                // The dependency is registered even when type is null, with null as its owner.
                registerFullnameDep(type, fullname);
            }
            else
            {
                if (_comps.Remove(fullname) == false)
                    return;
            }

            _changed = true;
        }

        /// <summary>
        /// Each part of a partial class is its own code element, so the class is a component when
        /// any of its parts is.
        /// </summary>
        private static bool isComponent(CodeElement el)
        {
            var cls = el as EnvDTE80.CodeClass2;
            if (cls == null || cls.ClassKind != EnvDTE80.vsCMClassKind.vsCMClassKindPartialClass)
                return el.IsComponent();
            return cls.Parts.Cast<CodeElement>().Any(part => part.IsComponent());
        }

        internal static void OnAdd(CodeElement el)
        {
            OnChange(el);
        }

        private static void registerFullnameDep(object owner, string fullname)
        {
            var dep = DependencyManager.CreateDependency(owner, "Component invalidator", DependencyType.AllChanges, fullname);
            // The handler only queues the fullname, so invalidation is deferred to the next
            // FlushChanges.
            DependencyManager.Add(() => _changesQueue.Add(fullname), dep);
        }

        private static void fullnameDep(string fullname)
        {
            IType comp;
            if (!_comps.TryGetValue(fullname, out comp))
                return;

            // The type is looked up again after it was invalidated. The entry is dropped if the
            // type no longer exists, and otherwise gets a fresh dependency, because the old one
            // has fired.
            comp = comp.Assembly.FindType(fullname);
            if (comp == null)            
                _comps.Remove(fullname);            
            else
            {
                _comps[fullname] = comp;
                registerFullnameDep(comp, fullname);
            }

            _changed = true;
        }

        private static List<object> _changesQueue = new List<object>();
        private static bool _changed;

        internal static void FlushChanges()
        {            
            Stopwatch sw = Stopwatch.StartNew();

            List<object> badRequests = new List<object>();

            // The queue is taken out before processing, because pumped events and fired
            // dependencies add to it while the loop runs; those additions wait for the next flush.
            var queue = _changesQueue.ToArray();
            _changesQueue.Clear();
            foreach (var chg in queue)
            {
                Action action = () =>
                {
                    if (chg is CodeElement)
                        onChange(chg as CodeElement);
                    else
                        fullnameDep(chg as string);
                };

                // A failing change is logged and kept instead of stopping the flush, so the other
                // queued changes are still processed.
                var excLog = action.ExecutingExceptions("ComponentManager proceed buffered changes");
                if (excLog != null)
                {
                    Log.Entry(excLog);
                    badRequests.Add(chg);
                }

                // After about 1.1 s, or while a solution is loading, pending UI events are pumped
                // between items to keep the UI responsive.
                if (sw.ElapsedMilliseconds > 1100 || VSEventManager.IsLoadingSolution)
                    CPUTools.DoEvents();
            }

            if (_changed)
            {
                refreshComponents();
                _changed = false;
            }

            // Failed requests are queued again and retried on the next flush.
            _changesQueue.AddRange(badRequests);
        }
    }
}
