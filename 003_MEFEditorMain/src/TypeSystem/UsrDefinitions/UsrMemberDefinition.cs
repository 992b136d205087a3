/*
 * Builds a member definition from a code-model variable. It takes the variable's name, static flag
 * and resolved type name, and reads its imports, exports and metadata through ComponentTools.
 * Default-value instructions are created only when the variable has an initializer.
 */
using EnvDTE;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    internal class UsrMemberDefinition : IMemberDefinition, IImportExportProvider
    {
        public readonly IInvokeInfo DefaultValueInstructions;
        
        public UsrMemberDefinition(CodeVariable variable)
        {
            this.Name = variable.Name;
            this.IsShared = variable.IsShared;
            var kind = variable.Kind;
            this.Type = (variable as CodeElement).ResolveType();
            // Construction fails when the type cannot be resolved, so a created definition always
            // has a non-null Type.
            if (Type == null) throw new UnresolvedTypeException("Cannot resolve type in variable " + Name);

            ExpMetaStorage totalMeta;
            this.ImpExpStorages = ComponentTools.GetImportsExports(variable as CodeElement, out totalMeta);
            this.MetaStorage = totalMeta;

            // Without an initializer, DefaultValueInstructions stays null.
            if (variable.InitExpression != null)
                DefaultValueInstructions = new UsrInvokeInfo(variable as CodeElement);
        }
        public bool IsShared { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public ImpExpStorage[] ImpExpStorages { get; private set; }
        public ExpMetaStorage MetaStorage { get; private set; }
    }
}
