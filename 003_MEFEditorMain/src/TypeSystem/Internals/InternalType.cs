/*
 * Turns a type definition into a built type in two steps. The constructor records the type's name
 * and alias as ancestors at distance 0 and leaves the type in build state. BuildType must then run
 * once, after every base type has been built; it collects ancestors and inherited methods from the
 * bases and merges them with the type's own method definitions, which include accessors generated
 * for members. Each method is indexed as a constructor or method, an overload, an implementation
 * or a link. Finally component info is derived from exports, imports and composition points, and
 * the public arrays are fixed. Is, Metric and ForEachBaseType then answer inheritance queries from
 * the ancestor table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Internals
{
    internal class InternalType : IType
    {
        #region private members

        /// <summary>
        /// Supplies the full name, the conversion of base-type names and the generic arguments of
        /// this type.
        /// </summary>
        private TypeSystemInfo _info;
        private ITypeDefinition _definition;
        /// <summary>
        /// An explicitly importing constructor always takes this slot, replacing whatever was
        /// there. A non-static parameterless constructor takes it only while it is still empty.
        /// </summary>
        private IMethodInfo _importingCtor;

        #region built members

        private List<IDependency> _dependencies = new List<IDependency>();
        // value: distance from this type
        private Dictionary<string, int> Ancestors = new Dictionary<string, int>(); 
        // sorted by order: closest ancestor ... farest one
        private List<KeyValuePair<string, int>> _sortedAncestors = new List<KeyValuePair<string, int>>();
        #endregion 
        #region inherited members
        /// <summary>
        /// Methods without invoke info. Adding any of them marks the type abstract, and derived
        /// types inherit them as methods they must implement.
        /// </summary>
        private List<InternalMethodInfo> _mustImplementMethods = new List<InternalMethodInfo>();
        /// <summary>
        /// Non-constructor methods that have a body; derived types receive these as their inherited
        /// normal and virtual methods.
        /// </summary>
        private List<InternalMethod> _implementedMethods = new List<InternalMethod>();
        /// <summary>
        /// Method infos that resolve to an implementation owned elsewhere, such as base
        /// constructors or inherited declarations matched to an overload; these are handed down to
        /// derived types as well.
        /// </summary>
        private Dictionary<IMethodInfo, IMethod> _links = new Dictionary<IMethodInfo, IMethod>();
        #endregion
        #region indexes
        private List<IMethodInfo> _constructors = new List<IMethodInfo>();
        private List<IMethodInfo> _methods = new List<IMethodInfo>();

        private List<IExport> _exports = new List<IExport>();
        private List<IImport> _imports = new List<IImport>();
        private List<ICompositionPoint> _compositionPoints = new List<ICompositionPoint>();

        /// <summary>
        /// Backs GetMethod. It holds own methods and links, but must-implement methods are indexed
        /// with no implementation, so they have no entry here.
        /// </summary>
        private Dictionary<IMethodInfo, IMethod> _methodToImplementation = new Dictionary<IMethodInfo, IMethod>();
        /// <summary>
        /// Keyed by signature. Links are never entered, so GetOverloads sees only methods this type
        /// indexes as its own.
        /// </summary>
        private MultiDictionary<string, IMethodInfo> _overloads = new MultiDictionary<string, IMethodInfo>();
        #endregion

        #endregion
        #region properties
        #region ITypeBase
        public Access Access { get; private set; }

        public IAssembly Assembly { get; private set; }

        public string FullName { get; private set; }

        public string Alias { get; private set; }

        public bool IsAbstract { get; private set; }

        public IComponentInfo ComponentInfo { get; private set; }

        public IDependency[] Dependencies { get; private set; }

        public IMethodInfo[] Constructors { get; private set; }

        public IMethodInfo[] Methods { get; private set; }
        #endregion

        // INTERNAL 
        public bool InBuildState { get; private set; }

        #endregion

        public InternalType(IAssembly assembly, ITypeDefinition definition, TypeSystemInfo info)
            :base()
        {
            if (info == null)
                throw new ArgumentNullException("info cannot be null");
            if (definition == null)
                throw new ArgumentNullException("definition cannot be null");
            if (assembly == null)
                throw new ArgumentNullException("assembly cannot be null");
            // Stays true until BuildType finishes; inheritFrom uses it to detect a base type that
            // has not been built yet.
            this.InBuildState = true;
            this._definition = definition;
            this._info = info;

            FullName = info.FullName;
            Alias = definition.Alias;
            Assembly = assembly;
            // Registering the type itself at distance 0 makes Is(FullName) true and
            // Metric(FullName) return 0; the alias gets the same treatment.
            Ancestors.Add(FullName, 0);
            if (Alias != null)
                Ancestors.Add(Alias, 0);
        
        }

        #region public methods
        /// <summary>
        /// The order matters: ancestors and inherited methods must be known before own methods are
        /// merged, and component info needs the exports, imports and constructors that the method
        /// phase collects.
        /// </summary>
        public void BuildType()
        {
            if (!InBuildState)
                throw new NotSupportedException("Type cannot be build twice");
            // phase 1 resolve inheritance 
            InheritanceInfo info = resolveInheritance();
            info.Freeze();
            // phase 2 resolve methods
            var notAssigned = getNotAssignedMethods();
            addMethods(notAssigned, info);
			
            // finishing
            checkComponentInfo();
            // The public arrays are snapshots. Anything added to the internal lists after this
            // point is not reflected in them.
            Methods = _methods.ToArray();
            Constructors = _constructors.ToArray();
            Dependencies = _dependencies.ToArray();
            InBuildState = false;
        }

        /// <summary>
        /// Links are resolved last because matching a declaration needs GetOverloads and GetMethod
        /// to already see every method this type defines or inherits.
        /// </summary>
        private void addMethods(NotAssignedMethodsContainer notAssigned, InheritanceInfo info)
        {
            // add normal methods; every method redefine matching normal method
            foreach (var normal in info.NormalMethods)
                addMethod(normal);

            // virtual methods cannot be redefined 
            addVirtualMethods(notAssigned, info);
            // must implement is either virtual or must be implemented
            var toLinkMethods = addMustImplementMethods(notAssigned, info);
            // all methods that are left need to be added 
            addRemainingMethods(notAssigned);

            // processing methods that must be fully or partially implemented
            resolveToLinkMethods(toLinkMethods, info);
        }

        /// <summary>
        /// Accessor definitions generated from members come first, followed by the explicit method
        /// definitions; the container then hands out matches and keeps the rest.
        /// </summary>
        private NotAssignedMethodsContainer getNotAssignedMethods()
        {
            List<IMethodDefinition> allDefinitions = createMemberDefinitions();

            allDefinitions.AddRange(_definition.MethodDefinitions);

            return new NotAssignedMethodsContainer(allDefinitions, _info);
        }

        /// <summary>
        /// For example, an inherited declaration with no body here is looked up among overloads of
        /// the same signature. If the match has an implementation, the declaration is linked to it.
        /// Otherwise it stays must-implement and the type becomes abstract.
        /// </summary>
        private void resolveToLinkMethods(IEnumerable<InternalMethodInfo> toLinkMethods, InheritanceInfo info)
        {
            // add current links
            foreach (var link in info.Links)
                addLink(link.Key, link.Value);
            // resolve to link methods
            foreach (var methodInfo in toLinkMethods)
            {
                IMethodInfo[] overloads = GetOverloads(methodInfo.Signature);
                IMethodInfo target = MethodTools.GetDeclarationMatch(methodInfo, overloads);
                IMethod overload = null;
                if (target != null)
                    overload = GetMethod(target);
                if (overload != null)
                    addLink(methodInfo, overload);
                else
                    addMustImplementMethod(methodInfo);
            }
        }

        /// <summary>
        /// Definitions not claimed by any inherited method are new to this type; those without
        /// invoke info become must-implement methods.
        /// </summary>
        private void addRemainingMethods(NotAssignedMethodsContainer notAssigned)
        {
            InternalMethodInfo info;
            foreach (ResolvedMethodDefinition res in notAssigned.Remaining)
            {
                info = new InternalMethodInfo(res);
                if (res.WrappedMethod.InvokeInfo == null)
                    addMustImplementMethod(info);
                else
                    addMethod(createMethod(info, res));
            }

        }

        /// <summary>
        /// An inherited declaration that has a matching own definition with a body becomes a real
        /// method that keeps the inherited method info. Those without a match or without a body are
        /// returned for linking.
        /// </summary>
        private IEnumerable<InternalMethodInfo> addMustImplementMethods(NotAssignedMethodsContainer notAssigned,
            InheritanceInfo info)
        {
            List<InternalMethodInfo> toLinkMethods = new List<InternalMethodInfo>();
            ResolvedMethodDefinition res;
            foreach (InternalMethodInfo imInfo in info.MustImplementMethods)
            {
                res = notAssigned.RemoveMatching(imInfo);
                if (res == null || res.WrappedMethod.InvokeInfo == null)
                {
                    toLinkMethods.Add(imInfo);
                }
                else
                    addMethod(createMethod(imInfo, res));

            }
            return toLinkMethods;
        }

        /// <summary>
        /// A redefinition replaces the inherited body but reuses the inherited method info, so
        /// lookups keyed by that info reach the new implementation.
        /// </summary>
        private void addVirtualMethods(NotAssignedMethodsContainer notAssigned, InheritanceInfo info)
        {
            // virtual methods cannot be redefined 
            ResolvedMethodDefinition virtualDefinition;
            foreach (InternalMethod virtualMethod in info.VirtualMethods)
            {
                virtualDefinition = notAssigned.RemoveMatching(virtualMethod.MethodInfo);
                if (virtualDefinition == null) // not redefined
                {
                    addMethod(virtualMethod);
                }
                else
                    addMethod(createMethod(virtualMethod.MethodInfo, virtualDefinition));
            }
        }

        private void addMethod(InternalMethod method)
        {
            // Callers must route methods without invoke info to addMustImplementMethod instead.
            if (method.InvokeInfo == null)
                throw new NotSupportedException("Cannot add must implement method");
            IMethodInfo info = method.MethodInfo;
            addDependencies(method);
            if (method.Exports != null)
                _exports.AddRange(method.Exports);
            if (method.Imports != null)
                _imports.AddRange(method.Imports);
            if (method.CompPointArgs != null)
                _compositionPoints.Add(new CompositionPoint(info, method.CompPointArgs, true));

            // constructors are not inherited
            if (!info.IsConstructor)
                _implementedMethods.Add(method);

            // Constructors are indexed too, so they appear in Constructors and overloads even
            // though they are not passed to derived types.
            addIndex(info, method, false);
            if (method.IsImportingCtor)
                _importingCtor = info;
            // The parameterless fallback is checked after the importing flag, so an explicit
            // importing constructor added earlier is kept.
            if (info.IsConstructor)
            {
                if (!info.IsStatic)
                    if (info.ParametersInfo.Parameters.Length == 0)
                        if (_importingCtor == null)
                            _importingCtor = info;
            }
        }

        private void addMustImplementMethod(InternalMethodInfo info)
        {
            IsAbstract = true;
            _mustImplementMethods.Add(info);
            // Indexed with no implementation, so the method is listed and found by signature while
            // GetMethod returns null for it.
            addIndex(info, null, false);
        }

        private void addLink(IMethodInfo methodInfo, IMethod linkTarget)
        {
            addIndex(methodInfo, linkTarget, true);
        }

        /// <summary>
        /// Own methods are listed and entered by signature. Links only map to an implementation.
        /// Both maps use the indexer, so a later entry for the same info replaces an earlier one.
        /// </summary>
        private void addIndex(IMethodInfo methodInfo, IMethod method, bool isLink)
        {
            if (method != null)
                _methodToImplementation[methodInfo] = method;

            if (!isLink)
            {
                if (methodInfo.IsConstructor)
                    _constructors.Add(methodInfo);
                else
                    _methods.Add(methodInfo);
                _overloads.Add(methodInfo.Signature, methodInfo);
            }
            else
                _links[methodInfo] = method;
        }

        private InternalMethod createMethod(IMethodInfo methodInfo, ResolvedMethodDefinition methodDefinition)
        {
            // The info is passed on as InternalMethodInfo; any other IMethodInfo implementation
            // arrives as null.
            return new InternalMethod(this, methodDefinition, methodInfo as InternalMethodInfo, _info);
        }

        /// <summary>
        /// After all bases are merged, ancestors are sorted by distance. For C : B : A this gives C
        /// 0, B 1, A 2. Ancestors at equal distance have no defined order, since List.Sort is not
        /// stable.
        /// </summary>
        private InheritanceInfo resolveInheritance()
        {
            InheritanceInfo info = new InheritanceInfo();
            if (_definition.BaseTypes != null)
                foreach(string baseTypeName in _definition.BaseTypes)
                    inheritFrom(baseTypeName, info);
            _sortedAncestors.AddRange(Ancestors);
            _sortedAncestors.Sort(
                (p1, p2) => p1.Value.CompareTo(p2.Value));
            return info;
        }

        /// <summary>
        /// A base that cannot be found is only logged and recorded at distance 1; its own ancestors
        /// and methods stay unknown. A base that is found must already be built, and one still in
        /// build state is reported as circular inheritance.
        /// </summary>
        private void inheritFrom(string baseTypeName, InheritanceInfo info)
        {
            baseTypeName = _info.ConvertTypeName(baseTypeName);
            InternalType baseType = Assembly.FindType(baseTypeName) as InternalType;
            if (baseType == null)
            {
                Log.Warning("{0} has unresolveable ancestor {1}", FullName, baseTypeName);
                Ancestors[baseTypeName] = 1;
                return;
            }
            if (baseType.InBuildState)
                throw new CircularInheritanceException(FullName, baseTypeName);
            // Base constructors become links: they resolve to the base implementation but are not
            // listed among this type's constructors.
            foreach(IMethodInfo baseType_ctor in baseType.Constructors)
                addLink(baseType_ctor, baseType.GetMethod(baseType_ctor));
            // The first distance recorded for a name is kept. If the first base reaches X at
            // distance 3 and a later base reaches it at 2, Metric(X) stays 3, so the order of
            // BaseTypes matters.
            foreach (var element in baseType.Ancestors)
                if (!Ancestors.ContainsKey(element.Key))
                    Ancestors.Add(element.Key, element.Value + 1);
            baseType.AddInheritedMethods(info);
        }

        /// <summary>
        /// Passes this type's implemented methods, open declarations and links to a derived type
        /// being built.
        /// </summary>
        internal void AddInheritedMethods(InheritanceInfo info)
        {
            info.AddMethods(_implementedMethods);
            info.AddMustImplement(_mustImplementMethods);
            info.AddLinks(_links);
        }

        /// <summary>
        /// An unknown signature yields an empty array, never null.
        /// </summary>
        public IMethodInfo[] GetOverloads(string signature)
        {
            List<IMethodInfo> infos = _overloads.Get(signature);

            if (infos == null)
                return new IMethodInfo[0];
            else
                return infos.ToArray();
        }

        /// <summary>
        /// Returns null when the info has no implementation here, for example for a must-implement
        /// method or an unknown info.
        /// </summary>
        public IMethod GetMethod(IMethodInfo methodInfo)
        {
            IMethod method;

            _methodToImplementation.TryGetValue(methodInfo, out method);
            return method;
        }

        #region build members
        /// <summary>
        /// Each member yields a get_ accessor with no parameters and a set_ accessor taking one
        /// value of the member type. Both read or write the data that the exec info stores under
        /// the member's name.
        /// </summary>
        private List<IMethodDefinition> createMemberDefinitions()
        {
            List<IMethodDefinition> definitions = new List<IMethodDefinition>();

            if (_definition.Members != null)
                foreach (IMemberDefinition member in _definition.Members)
                {
                    // The lambdas capture this per-iteration local, so each accessor pair is bound
                    // to its own member.
                    IMemberDefinition currentMember = member;
                    string rawType = currentMember.Type;
                    MemberMethodDefinition getter = new MemberMethodDefinition("get_", currentMember,
                        new NativeInvokeInfo(inf => nativeGetter(currentMember, inf), rawType, new string[0]));
                    MemberMethodDefinition setter = new MemberMethodDefinition("set_", currentMember,
                        new NativeInvokeInfo(inf => nativeSetter(currentMember, inf), rawType, new[] { rawType }));
                    definitions.Add(getter);
                    definitions.Add(setter);
                }
            return definitions;
        }

        #region native invokes
        private IInstance nativeGetter(IMemberDefinition member, IExecInfo info)
        {
            // A member that was never set, or that holds something other than an instance, reads
            // as the Null instance. This requires the exec info to also implement
            // IParsingServices.
            IInstance retVal = info.GetData(member.Name) as IInstance;
            if (retVal == null)
                retVal = ((IParsingServices)info).InstanceCreator.Null;
            return retVal;
        }
        private IInstance nativeSetter(IMemberDefinition member, IExecInfo info)
        {
            // Stores the first argument under the member name and returns that same instance.
            IInstance retVal = info.CallInfo.Arguments[0].Instance;
            info.SetData(member.Name, retVal);
            return retVal;
        }


        #endregion
        #endregion
        #region attributes

        /// <summary>
        /// Each export storage is resolved against this type with shared metadata, and its
        /// dependencies are recorded. If any export resolves to null, the method returns at once
        /// and no component info is created.
        /// </summary>
        private void checkComponentInfo()
        {
            List<IExport> selfExports = new List<IExport>();
            
            var expStorageProvider = _definition as IImportExportProvider;
            if (expStorageProvider != null)
            {
                if (expStorageProvider.ImpExpStorages != null)
                {
                    IMetaExport metadata = null;
                    if (expStorageProvider.MetaStorage != null)
                        metadata = expStorageProvider.MetaStorage.Resolve(this);
                    foreach (ExpStorage expStorage in expStorageProvider.ImpExpStorages)
                    {
                        IExport export = expStorage.Resolve(this, null, metadata);
                        addDependencies(expStorage);
                        if (export == null)
                            return;
                        selfExports.Add(export);
                    }
                }
            }

            // Component info is created only when the type has an export, an import or a
            // composition point.
            if (_exports.Count > 0 || _imports.Count > 0 || selfExports.Count > 0 || _compositionPoints.Count > 0)
                createComponentInfo(selfExports);
        }

        private void createComponentInfo(List<IExport> selfExports)
        {
            // When no composition point was declared, the first non-static parameterless
            // constructor in order becomes the default one.
            if (_compositionPoints.Count == 0)
            {
                foreach (IMethodInfo method in _constructors)
                    if (method.IsConstructor)
                        if (!method.IsStatic)
                            if (method.ParametersInfo.Parameters.Length == 0)
                            {
                                _compositionPoints.Add(
                                    new CompositionPoint(method, new IInstance[0], false)
                                );
                                break;
                            }
            }
                
            ComponentInfo = new ComponentInfo(
                                    FullName,
                                    _compositionPoints,
                                    _exports,
                                    _imports, 
                                    selfExports,
                                    _importingCtor);


        }
        #endregion
        #endregion

        #region interface methods

        /// <summary>
        /// System.Null is compatible in both directions. Otherwise the check covers the type
        /// itself, its alias and every recorded ancestor, including unresolved ones.
        /// </summary>
        public bool Is(string fullname)
        {
            if (FullName == "System.Null" || fullname == "System.Null")
                return true;
            return Ancestors.ContainsKey(fullname);
        }

        /// <summary>
        /// Returns the inheritance distance: 0 for the type itself, 1 for a direct base, and
        /// int.MaxValue for an unrelated type. System.Null on either side gives 0.
        /// </summary>
        public int Metric(string parentType)
        {
            if (FullName == "System.Null" || parentType == "System.Null")
                return 0;
            int value;
            if (!Ancestors.TryGetValue(parentType, out value))
                return int.MaxValue;
            return value;
        }
        /// <summary>
        /// Visits the nearest names first, starting with the type itself, and stops at the first
        /// name the predicate accepts.
        /// </summary>
        public bool ForEachBaseType(Predicate<string> predicate)
        {
            foreach (var pair in _sortedAncestors)
                if (predicate(pair.Key))
                    return true;
            return false;
        }

        /// <summary>
        /// Generic arguments are answered by the type system info, either by position or by name.
        /// </summary>
        public string Generic(int position)
        {
            return _info.Generic(position);
        }
        public string Generic(string name)
        {
            return _info.Generic(name);
        }
        #endregion

        #region internal
        internal void DirectLoad(IExecInfo execInfo, object data)
        {
            // Loading and the check before it are delegated to the definition.
            _definition.DirectLoad(execInfo, data);
        }

        internal bool CanLoadFrom(object data)
        {
            return _definition.CanLoadFrom(data);
        }
        #endregion
        // debug
        public override string ToString()
        {
            return this.FullName;
        }


        #region private methods
        /// <summary>
        /// Dependencies from export storages and added methods accumulate in order; duplicates are
        /// not filtered.
        /// </summary>
        private void addDependencies(ImpExpStorage storage)
        {
            _dependencies.AddRange(storage.Dependencies);
        }
        private void addDependencies(InternalMethod method)
        {
            _dependencies.AddRange(method.Dependencies);
        }

        #endregion
    }
}
