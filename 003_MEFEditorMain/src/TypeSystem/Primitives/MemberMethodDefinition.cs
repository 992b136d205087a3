/*
 * Wraps a member as a native method whose name is the prefix joined to the member name, and copies
 * the member's static flag and its import/export data.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary> Method representing single field </summary>
    internal class MemberMethodDefinition : NativeMethodDefinition, IImportExportProvider
    {
        /// <summary>
        /// For example, the prefix "get_" and the member "Count" give the name "get_Count".
        /// </summary>
        public MemberMethodDefinition(string prefix, IMemberDefinition member, NativeInvokeInfo invokeInfo)
            : base(prefix + member.Name, invokeInfo, keepOwnerReference: false)
        {
            base.IsStatic = member.IsShared;

            var expProv = member as IImportExportProvider;
            // For a member that is not an import/export provider, ImpExpStorages and MetaStorage
            // stay null.
            if (expProv == null) return;
            ImpExpStorages = expProv.ImpExpStorages;
            MetaStorage = expProv.MetaStorage;
        }

        public ImpExpStorage[] ImpExpStorages { get; private set; }
        public ExpMetaStorage MetaStorage { get; private set; }
    }
}
