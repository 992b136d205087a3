using Mono.Cecil;

using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.MSIL
{
    /// <summary>
    /// A field of a type read from a compiled assembly, with its imports and exports.
    /// </summary>
    internal class MSILMemberDefinition : ExtensionPoints.IMemberDefinition, IImportExportProvider
    {
        /// <param name="field">The field read by Cecil.</param>
        /// <param name="componentTest">If false, the field's attributes are not read and it has no imports or exports.</param>
        public MSILMemberDefinition(FieldDefinition field, bool componentTest)
        {
            Name = field.Name;
            Type = MSILTypeDefinition.GetRawname(field.FieldType);
            IsShared = field.IsStatic;

            ExpMetaStorage metadata = null;
            ImpExpStorages = componentTest ? ComponentTools.GetImportsExports(field, out metadata) : new ImpExpStorage[0];
            MetaStorage = metadata;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public bool IsShared { get; private set; }
        public ImpExpStorage[] ImpExpStorages { get; private set; }
        public ExpMetaStorage MetaStorage { get; private set; }
    }
}
