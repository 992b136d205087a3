/*
 * Shared base for import and export storage. SetStorage must store the attribute and contract name
 * before Resolve, which records dependencies and looks up the contract type in the context type's
 * assembly.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.DependencyHandling;
using MEFEditor.Main.Tools;
using System.Collections.Generic;

namespace MEFEditor.Main.ComponentModel
{
    internal abstract class ImpExpStorage
    {
        object _atr;
        protected IType ContractType;
        protected string ContextContract;
        protected List<IDependency> _dependencies;
        public IEnumerable<IDependency> Dependencies
        {
            get;
            private set;
        }

        protected void SetStorage(object atr,string contextContract)
        {
            _atr = atr;
            ContextContract = contextContract;
        }

        protected IInstance Resolve(IType contextType)
        {
            IDependency d = DependencyManager.CreateDependency(ContextContract, "ImpExpStorage ContractType dependency", DependencyType.Extension, ContextContract);
            // Dependencies is rebuilt on every call and starts with the dependency on the contract
            // type. That dependency is registered before the lookup, so it is recorded even when
            // the type is not found.
            Dependencies = _dependencies = new List<IDependency>();
            _dependencies.Add(d);
            ContractType = contextType.Assembly.FindType(ContextContract);
            if(ContractType == null)
            {
                return null;
            }
            // A null result here still leaves ContractType set, unlike the earlier return.
            if (_atr == null)
            {
                return null;
            }
            IDependency[] dep;
            IInstance ret = AttributeTools.InstanceFromAttribute(contextType,_atr, out dep);
            _dependencies.AddRange(dep);
            return ret;
        }
    }
}
