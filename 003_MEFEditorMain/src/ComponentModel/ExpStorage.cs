/*
 * Describes one export. The shared base resolves the export's attribute and contract type, and
 * Resolve combines that result with the given getter and metadata into an IExport.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.ComponentModel
{
    internal class ExpStorage : ImpExpStorage
    {
        private class ExpDef : IExport
        {
            public string Contract
            {
                get;
                set;
            }

            public IMethodInfo Getter
            {
                get;
                set;
            }

            public IType ExportType
            {
                get;
                set;
            }

            public IMetaExport Meta
            {
                get;
                set;
            }
        }

        public ExpStorage(object atr, string contextContract)
        {
            SetStorage(atr, contextContract);
        }

        internal IExport Resolve(IType contextType, IMethodInfo getter, IMetaExport metadata)
        {
            IInstance ins = Resolve(contextType);
            // The base sets ContractType even when it returns null for a missing attribute, so
            // only a contract type absent from the context assembly ends with no export.
            if(ContractType == null)
            {
                return null;
            }
            ExpDef ret = new ExpDef();
            ret.ExportType = ContractType;
            ret.Meta = metadata;
            if (ins != null)
                ret.Contract = ins.GetData("Contract") as string;
            // The attribute's own Contract wins; without an attribute or a contract entry, the
            // context contract name is used.
            if (ret.Contract == null)
                ret.Contract = ContextContract;
            ret.Getter = getter;
            return ret;
        }
    }
}
