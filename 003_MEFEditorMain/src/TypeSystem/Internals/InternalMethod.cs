/*
 * Wraps a resolved method definition as an IMethod and, during construction, works out its
 * composition roles from the providers the definition implements: an importing constructor, a
 * composition point and import/export storages. Each resolve step appends the dependencies it
 * reports to a shared list, and that list is frozen into Dependencies only after all three steps
 * have run. Imports can be set by the importing-constructor step and then reassigned by the
 * import/export step, which runs last.
 */
using System;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.Main.ComponentModel;

namespace MEFEditor.Main.TypeSystem.Internals
{
    class InternalMethod : IMethod
    {
        private InternalMethodInfo _methodInfo;
        List<IDependency> _deps = new List<IDependency>();

        internal IInstance[] CompPointArgs;
        internal IExport[] Exports;
        internal IImport[] Imports;
        public bool IsImportingCtor;

        public InternalMethod(InternalType type, ResolvedMethodDefinition resolvedDefinition, InternalMethodInfo methodInfo, TypeSystemInfo typeInfo)
        {
            _methodInfo = methodInfo;
            ParametersInfo = new InternalParametersInfo(resolvedDefinition);
            IMethodDefinition definition = resolvedDefinition.WrappedMethod;
            InvokeInfo = definition.InvokeInfo;
            // The method must be invokable, so a definition with no InvokeInfo, such as an
            // abstract declaration, is rejected here.
            if (InvokeInfo == null) throw new NullReferenceException("definition.InvokeInfo cannot be null. Possible mistaken meaning of InvokeInfo==null, IMethod cannot be created for abstract method declaration");
            if (MethodInfo == null) throw new NullReferenceException("methodInfo cannot be null");

            this.ContainingType = type;

           // Each cast yields null when the definition is not that kind of provider, and every
           // resolve method returns early on null.
           resolveImportingCtorProvider(definition as ICompositionProvider);
           resolveCompPointProvider(definition as ICompositionProvider);
           resolveImpExpProvider(definition as IImportExportProvider);

           Dependencies = _deps.ToArray();
        }

        private void resolveImportingCtorProvider(ICompositionProvider provider)
        {
            if (provider == null || provider.ImportingCtor == null) return;
            Imports = provider.ImportingCtor.Resolve(ContainingType, _methodInfo);
            _deps.AddRange(provider.ImportingCtor.Dependencies);
            IsImportingCtor = true;
        }

        private void resolveCompPointProvider(ICompositionProvider provider)
        {
            if (provider == null || provider.CompositionPoint == null) return;
            var args = provider.CompositionPoint.Resolve(ContainingType);
            // Dependencies are recorded before the null check, so they are kept even when the
            // composition point yields no arguments and CompPointArgs stays null.
            _deps.AddRange(provider.CompositionPoint.Dependencies);
            if (args == null) return;
            CompPointArgs = args;
        }

        private void resolveImpExpProvider(IImportExportProvider provider)
        {
            #region option handling
            if (provider == null || provider.ImpExpStorages == null || provider.ImpExpStorages.Length == 0)
                return;
            
            // The accessor's shape decides its role: one parameter (setter-like) may import, while
            // zero parameters with a non-void return (getter-like) may export. Any other shape
            // returns here and leaves Exports and Imports untouched.
            int paramsCount = _methodInfo.ParametersInfo.Parameters.Length;
            bool prefImport = paramsCount == 1;
            bool prefExport = paramsCount == 0 && _methodInfo.ReturnType != "System.Void";

            if (!prefImport && !prefExport)
                return;
            #endregion

            List<IExport> exports = new List<IExport>();
            List<IImport> imports = new List<IImport>();

           
            // Metadata is resolved once and shared by every export resolved below.
            IMetaExport meta = null;
            if (provider.MetaStorage != null)
                meta = provider.MetaStorage.Resolve(ContainingType);
            
            foreach (var m in provider.ImpExpStorages)
            {
                ExpStorage exStorage = m as ExpStorage;
                ImpStorage imStorage = m as ImpStorage;

                if (exStorage != null && prefExport)
                {
                    IExport exp = exStorage.Resolve(ContainingType, _methodInfo, meta);
                    // Dependencies are added even when the storage resolves to null. Storages that
                    // do not match the preferred role are skipped without adding theirs.
                    _deps.AddRange(m.Dependencies);

                    if (exp == null)
                        continue;

                    exports.Add(exp);
                }
                else if (imStorage != null && prefImport)
                {
                    IImport imp = imStorage.Resolve(ContainingType, _methodInfo);
                    _deps.AddRange(m.Dependencies);

                    if (imp == null)
                        continue;

                    imports.Add(imp);
                }
            }

            // Both arrays are assigned, so the role not taken ends up empty rather than null.
            Exports = exports.ToArray();
            Imports = imports.ToArray();
        }

        public IMethodInfo MethodInfo
        {
            get { return _methodInfo; }
        }

        public IInvokeInfo InvokeInfo
        {
            get;
            private set;
        }

        public IType ContainingType
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return _methodInfo.ToString();
        }

        public IParametersInfo ParametersInfo
        {
            get;
            private set;
        }


        public IDependency[] Dependencies
        {
            get;
            private set;
        }
    }
}
