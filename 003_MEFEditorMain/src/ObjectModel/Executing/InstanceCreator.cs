using System;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Drawing;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.ObjectModel.Executing
{
    /// <summary> Creator of instances </summary>
    internal class InstanceCreator : IInstanceCreator
    {
        #region SECTION: Public

        /// <summary> Number of instances created </summary>
        public int InstanceCount { get { return _executionData.InstanceCount; } }

        /// <inheritdoc />
        public IInstance Null { get; private set; }
        /// <inheritdoc />
        public IInstance Void { get; private set; }

        #endregion
        #region SECTION: Internal

        /// <summary> Get unique identifier starting with given prefix </summary>
        internal string GetUnique(string prefix)
        {
            // Appends an increasing counter until the id is free, e.g. prefix "x" gives "x", then
            // "x1", "x2". Ids are never removed from this creator.
            int i = 0;
            var id = prefix;
            while (_IDs.Contains(id)) id = prefix + (++i);
            _IDs.Add(id);
            return id;
        }

        /// <summary> Set starting point to count instances for limitation </summary>
        internal void ShiftLimit()
        {
            // Counts are not reset. Later limit checks measure only instances created after this
            // point.
            _shiftInstancesCount = _executionData.InstanceCount;
        }
        #endregion
        #region SECTION: Private

        protected Instance createInstance(IType type)
        {
            var instance = new Instance(type as InternalType, _ccData, false);
            registerInstance(instance);
            return instance;
        }
        private void registerInstance(Instance instance)
        {
            // Only components and types with a no-object drawing definition are explored. Every
            // instance still counts toward the limit.
            if (instance.IsComponent) _executionData.ExploreInstance(instance);
            else if (DrawingDefinitionsProvider.GetNoObjectDefinition(instance.Type) != null) _executionData.ExploreInstance(instance);

            _executionData.InstanceCount++;
            // The limit is relative to the last ShiftLimit. With a baseline of 1000 and a limit of
            // 500, reaching 1501 instances throws.
            if (_executionData.InstanceCount - _shiftInstancesCount > _instanceLimit)
                throw new InstanceLimitReachedException();
        }

        private IType findType(string typeName)
        {
            return _ccData.FindType(typeName);
        }
        #endregion

        private HashSet<string> _IDs = new HashSet<string>();
        private Dictionary<IType, Instance> _sharedInstances = new Dictionary<IType, Instance>();
        private CrossCallData _ccData;
        protected ExecutionData _executionData;
        private int _shiftInstancesCount = 0;
        private readonly int _instanceLimit;

        public InstanceCreator(int instanceLimit, CrossCallData ccData)
        {
            this._ccData = ccData;
            _instanceLimit = instanceLimit;
            _executionData = _ccData.ExecutionData;
            // ExecutionData must exist before the creator is built, because instance registration
            // updates its counts.
            if (_executionData == null) throw new System.NullReferenceException("ccData.ExecutionData cannot be null");
        }

        /// <summary> Do dummy initialization </summary>
        public void Initialization()
        {
            var runtime = AssemblyLoader.Runtime;
            // Null and Void are created through createInstance, so they count toward InstanceCount
            // like any other instance.
            Null = createInstance(runtime.FindType("System.Null"));
            Void = createInstance(runtime.FindType("System.Void"));
        }

        /// <inheritdoc /> 
        public IInstance GetSharedInstance(IType type)
        {
            var it = type as InternalType;
            if (it == null) throw new NotSupportedException("Given type is not supported internal type");
            Instance instance;

            // Shared instances are cached per type, so later calls return the same instance
            // without constructing it again.
            if (_sharedInstances.TryGetValue(it, out instance)) return instance;

            instance = Instance.ConstructSharedInstance(it, _ccData);
            return _sharedInstances[it] = instance;
        }

        /// <inheritdoc />
        public IInstance CreateInstance(IType type)
        {
            var it = type as InternalType;
            if (it == null) throw new NotSupportedException("Given type is not supported InternalType");
            return createInstance(it);
        }

        /// <inheritdoc />
        public IInstance CreateInstance(string typeName)
        {
            var type = findType(typeName);
            // Returns null rather than throwing when the type name is unknown.
            if (type == null) return null;
            return CreateInstance(type);
        }

        /// <inheritdoc />
        public IInstance CreateInstance(string typeName, object data)
        {
            var type = findType(typeName) as InternalType;
            if (type == null) return null;
            // Data is checked before the instance is created, so rejected data adds nothing to the
            // instance count.
            if (!type.CanLoadFrom(data)) return null;
            var instance = createInstance(type);
            var info = new ExecInfo(_ccData, instance, null);
            // The context must be set before DirectLoad, which receives this info.
            info.SetContext(_ccData.Context);
            type.DirectLoad(info, data);
            return instance;
        }

        /// <summary>
        /// For creation instances of internal types. 
        /// NOTE: internal types cannot be constructed by call new type(args),
        /// all needs be constructed by calling a static method or a constructor.
        /// </summary>
        /// <param name="type">An type</param>
        /// <param name="constructoInfo">A constructor method info</param>
        /// <param name="callInfo">The parameters of the constructor</param>
        /// <returns>An instance of internal type</returns>
        /// <exception cref="NotSupportedException"></exception>
        public IInstance ConstructInstance(IType type, IMethodInfo constructoInfo, ICallInfo callInfo)
        {
            if (!constructoInfo.IsConstructor)
                throw new NotSupportedException("given methodInfo is not Constructor");
            var it = type as InternalType;
            if (it == null) throw new NotSupportedException("given type is not supported InternalType");

            var instance = createInstance(it);
            // The constructor runs on an instance that is already registered and counted.
            instance.CallMethod(constructoInfo, callInfo);
            return instance;
        }

        /// <inheritdoc />
        public IAssembly GetAssembly(string assemblyPath)
        {
            var ass = AssemblyLoader.LoadAssembly(assemblyPath, true, false);
            // Dependencies are recorded only when the assembly was loaded.
            if (ass != null) _ccData.AddDependencies(ass.Dependencies);
            return ass;
        }
    }
}
