using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.Tools;
using System;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    /// Defines the import.
    /// </summary>
    internal class ImpStorage : ImpExpStorage
    {
        /// <summary>
        /// Implements the IImport.
        /// </summary>
        class ImpDef : IImport
        {
            /// <summary>
            /// Gets or sets the contract.
            /// </summary>
            /// <value>
            /// The contract.
            /// </value>
            public string Contract
            {
                get;
                set;
            }

            /// <summary>
            /// The property setter (if the import is done by property).
            /// </summary>
            /// <value>
            /// The setter.
            /// </value>
            public IMethodInfo Setter
            {
                get;
                set;
            }

            /// <summary>
            /// The import constructor if the import was set by constructor information - e.g.::
            /// <code>[ImportingConstructor]</code>.
            /// </summary>
            /// <value> The import constructor.</value>
            public IMethodInfo ImportCtor
            {
                get;
                set;
            }

            /// <summary>
            /// True if the import allows the import of more objects in once.
            /// </summary>
            /// <value>
            /// True if allow many, false if not.
            /// </value>
            public bool AllowMany
            {
                get;
                set;
            }

            /// <summary>
            /// A value indicating whether the import can has empty default value if no export<br/> is suits this import..
            /// </summary>
            /// <value>
            /// True if it allows default, false if not.
            /// </value>
            public bool AllowDefault
            {
                get;
                set;
            }

            /// <summary>
            /// True if the import is a prerequisity.
            /// </summary>
            /// <value>
            /// True if it is a prerequisity, false if not.
            /// </value>
            public bool IsPrerequisity
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets information about the import.
            /// </summary>
            /// <value>
            /// Information describing the import.
            /// </value>
            public IImportTypeInfo ImportTypeInfo
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ImpStorage class.
        /// </summary>
        /// <param name="atr">The atr.</param>
        /// <param name="contextContract">(optional) if it is null, or the contract is not specified in attribute,<br/>it has the same value as the class full-name by default..</param>
        public ImpStorage(object atr, string contextContract = null)
        {
            SetStorage(atr, contextContract);
        }

        /// <summary>
        /// Resolves the Import on the context object.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        /// <returns></returns>
        private ImpDef resolve(IType contextType)
        {
            // The base Resolve also sets up _dependencies, which addDependencies later appends to,
            // so it must run first.
            IInstance ins = Resolve(contextType);
            if(ContractType == null)
            {
                return null;
            }
            ImpDef ret = new ImpDef();
            if (ins != null)
            {
                ret.Contract = ins.GetData("Contract") as string;
                object m = ins.GetData("AllowMany");
                object n = ins.GetData("AllowDefault");
                // Attribute values that are not set leave AllowDefault and AllowMany false.
                if (n != null)
                    ret.AllowDefault = (bool)n;
                if (m != null)
                    ret.AllowMany = (bool)m;
            }
            // AllowMany has to be known first because it affects how the item type is worked out.
            // With AllowMany, the item type may differ from the contract type.
            ret.ImportTypeInfo = TypeTools.CreateImportInfo(ContractType, contextType.Assembly, ret.AllowMany);
            // Runs after ImportTypeInfo is set because it reads ItemType and MetaDataType from it.
            addDependencies(contextType, ret);
            // Contract fallback order: the explicit attribute contract, then the full name of the
            // import item type, then the context contract.
            if (ret.Contract == null && ret.ImportTypeInfo != null)
                ret.Contract = ret.ImportTypeInfo.ItemType.FullName;
            if (ret.Contract == null)
                ret.Contract = ContextContract;
            return ret;
        }

        /// <summary>
        /// Adds the dependencies.
        /// </summary>
        /// <param name="contextType">Type of the context.</param>
        /// <param name="imp">The imp.</param>
        private void addDependencies(IType contextType, ImpDef imp)
        {
            // With no type info, the only dependency is the contract dependency that the base
            // Resolve added.
            if (imp.ImportTypeInfo != null)
            {
                IDependency d1 = DependencyManager.CreateDependency(contextType, "ItemType dep",DependencyType.Extension, imp.ImportTypeInfo.ItemType.FullName);
                _dependencies.Add(d1);
                IType metaData = imp.ImportTypeInfo.MetaDataType;
                if (metaData != null)
                {
                    IDependency d2 = DependencyManager.CreateDependency(contextType, "MetadataType dep",DependencyType.Extension, metaData.FullName);
                    _dependencies.Add(d2);
                }
            }
        }
        internal IImport Resolve(IType contextType, IMethodInfo setter)
        {
            ImpDef imp = resolve(contextType);
            if (imp == null)
                return null;
            imp.Setter = setter;
            return imp;
        }

        /// <summary>
        /// Imports through a constructor are always marked as prerequisites, because the
        /// constructor cannot run until they are filled.
        /// </summary>
        internal IImport ResolveCtorImport(IType contextType,IMethodInfo ctor)
        {
            ImpDef imp = resolve(contextType);
            if (imp == null)
                return null;
            imp.ImportCtor = ctor;
            imp.IsPrerequisity = true;
            return imp;
        }
    }
}
