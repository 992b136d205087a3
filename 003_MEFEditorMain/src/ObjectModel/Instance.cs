/*
 * Models a value during interpretation: its creation type, its current type after casts, named
 * data slots and its editations. CallMethod routes each call. It first adopts the active running
 * cross call data and records the analyzed line as the last modification. It then hands the call
 * to a proxy protocol stored in the data, or runs it through ObjectModelManager. When this
 * instance or any argument is dirty, it skips execution and spreads dirtiness to the arguments and
 * the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Linq.Expressions;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.Editations;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.ObjectModel
{
    /// <summary>
    /// Represents instances in editor - modified by change in code if needed
    /// </summary>
    internal sealed class Instance : IInstance
    {
        /// <summary>
        /// Cast replaces this, so several views share one editations object.
        /// </summary>
        private InstanceEditations _editations;

        public bool IsDirty { get; private set; }
        public readonly InternalType OriginType;

        public void SetDirty()
        {
            IsDirty = true;
        }

        public bool IsShared { get; private set; }

        IType _currentType = null;
        public IType Type
        {
            get { return _currentType; }
        }


        public IComponentInfo ComponentInfo { get; private set; }
        public bool IsComponent { get; private set; }

        

        public IType CreationType
        { get { return OriginType; } }

        public IInterpretingInfo InterpretingInfo
        { get { return CCData.InterpretingInfo; } }

        public bool IsConstructed { get; private set; }

        public bool IsStartingInstance { get; internal set; }

        bool _idWasSet = false;
        Dictionary<string, object> _data = new Dictionary<string, object>();
        Dictionary<string, IInstance> _instances = new Dictionary<string, IInstance>();

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062")]
        public Instance(InternalType type, CrossCallData ccData, bool isShared = false)
        {
            CCData = ccData;
            IsShared = isShared;
            // OriginType stays the creation type; only _currentType changes, and only through
            // Cast.
            _currentType = OriginType = type;
            _editations = new InstanceEditations(this);
            IsComponent = (type.ComponentInfo != null);
            ComponentInfo = type.ComponentInfo;
            // Creates the value slot up front so the Value indexer never hits a missing key.
            _data[".mefeditor.value-dataField"] = null;
            HintID(type.FullName); // workaround
            // HintID gives a unique ID from the type name only while the cross call data is
            // running. Resetting the flag lets the first later HintID call replace that ID once.
            _idWasSet = false;
        }


        public static Instance ConstructSharedInstance(InternalType type, CrossCallData ccData)
        {
            Instance instance = new Instance(type, ccData, true);
            // With no parameterless constructor, the shared instance is returned without a
            // constructor call and IsConstructed stays false.
            IMethodInfo paramLess = Tools.TypeTools.GetParamLessCtor(type, true);

            if (paramLess != null)
                instance.CallMethod(paramLess, new CallInfo());

            return instance;
        }


        public IInstance CallMethod(IMethodInfo methodInfo, ICallInfo callInfo)
        {
            CrossCallData activeData = ObjectModelManager.ActiveCrossCallData;
            
            // Only a running active cross call data replaces the stored one, so later calls and
            // dependencies go to the interpretation in progress.
            if (CCData != activeData
                && activeData != null
                && activeData.IsRunning)
            {
                CCData = activeData;
            }

            setLastModification();
            if (IsDirty)
                return proceedDirtyCall(methodInfo, callInfo);
            // One dirty argument is enough to skip running the method.
            if (callInfo.Arguments != null)
                foreach (IArgumentInfo argInfo in callInfo.Arguments)
                {
                    if(argInfo.Instance == null)
                        continue;
                    if (argInfo.Instance.IsDirty)
                        return proceedDirtyCall(methodInfo, callInfo);
                }

            return proceedCall(methodInfo, callInfo);
        }

        internal CrossCallData CCData { get; private set; }


        IInstance proceedCall(IMethodInfo methodInfo, ICallInfo callInfo)
        {
            ExecInfo execInfo = new ExecInfo(CCData, this, callInfo);
            // A proxy protocol stored in the data takes every call before the implementation
            // lookup. Its context gets no invoke info, so it imports no namespaces.
            ProxyProtocol proxyProtocol = GetData(".mefeditor.proxyProtocol-dataField") as ProxyProtocol;

            if (proxyProtocol != null)
            {
                Context proxyContext = new Context(proxyProtocol.ProxiedType, null, CCData);
                execInfo.SetContext(proxyContext);
                return proxyProtocol.ProxyCall(methodInfo, execInfo);
            }

            IMethod impl = getImplementation(methodInfo);
            if (impl == null)
                return null;
            // Set before the implementation's dirty check, so the instance counts as constructed
            // even when a dirty constructor is skipped.
            if (methodInfo.IsConstructor)
                IsConstructed = true;

            if (impl.InvokeInfo.IsDirty)
                return proceedDirtyCall(methodInfo, callInfo);

            IInstance instance = ObjectModelManager.RunMethod(execInfo, methodInfo, impl, CCData);
            return instance;
        }

        IMethod getImplementation(IMethodInfo declaration)
        {
            IMethod result = null;
            // Virtual calls resolve on the creation type, so a cast view still reaches the
            // override; non-virtual calls resolve on the current, cast type.
            if (declaration.IsVirtual)
                result = getOriginTypeMethod(declaration);
            else
                result = getCurrentTypeMethod(declaration);
                
            if (result == null)
                Log.Warning("Implementation for method '{0}' wasn't found", declaration.ToString());
            return result;
        }

        private void setLastModification()
        {
            IExecInfo einfo = CCData.Peek;
            if (einfo != null && einfo.Analyzing != null)
                Editations.SetLastModification(einfo.Analyzing.CurrentLine);
        }

        IInstance proceedDirtyCall(IMethodInfo calledMethod, ICallInfo callInfo)
        {
            if(callInfo.Arguments != null)
                foreach (IArgumentInfo argInfo in callInfo.Arguments)
                {
                    Instance iArg = argInfo.Instance as Instance;
                    if (iArg != null)
                        iArg.IsDirty = true;
                }

            IsDirty = true;

            IInstance result;
            if (calledMethod.IsConstructor)  // return this instance if constructor was called
                result = this;
            else
            {
                // For other methods, a placeholder of the declared return type is made, falling
                // back to a "System.Null" instance when none can be created.
                result = CCData.InstanceCreator.CreateInstance(calledMethod.ReturnType);
                if (result == null)
                    result = CCData.InstanceCreator.CreateInstance("System.Null");
            }

            // The result is always marked dirty, even when it is this instance, so dirtiness flows
            // into whatever uses it.
            result.SetDirty();
            return result;
        }

        /// <summary>
        /// The cast view shares data and editations with this instance, so writes through either
        /// are seen by both; only the current type differs. A dirty instance gives a dirty view.
        /// </summary>
        public IInstance Cast(IType type)
        {
            Instance instance = CCData.InstanceCreator.CreateInstance(CreationType) as Instance;
            instance._editations = this._editations;
            instance._data       = this._data;
            instance._currentType = type;
            instance.IsConstructed = this.IsConstructed;
            instance.IsDirty = this.IsDirty;
            return instance;
        }



        IMethod getCurrentTypeMethod(IMethodInfo methodInfo)
        {
            return _currentType.GetMethod(methodInfo);
        }

        IMethod getOriginTypeMethod(IMethodInfo methodInfo)
        {
            return OriginType.GetMethod(methodInfo);
        }


        public object GetData(string name)
        {
            object result;
            // A missing name and a name stored with null both give null.
            if (_data.TryGetValue(name, out result))
                return result;
            return null;
        }

        internal void SetData(string name, object data)
        {
            _data[name] = data;
        }

        public object Value
        {
            get { return _data[".mefeditor.value-dataField"]; }
        }

        public string ID { get; private set;}
        public void HintID(string id) 
        {
            if (!CCData.IsRunning)
                return;

            if (_idWasSet)
                return;

            ID = CCData.InstanceCreator.GetUnique(id);
            _idWasSet = true;
        }

        public IEditations Editations
        { get { return _editations; } }
    }
}
