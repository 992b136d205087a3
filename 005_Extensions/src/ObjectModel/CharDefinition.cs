using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Exported through MEF as an ITypeDefinition, mapping the runtime char type under the alias
    /// "char".
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    class CharDefinition : RuntimeTypeDefinition
    {
        public CharDefinition()
        {
            this._rawName = typeof(char).FullName;
            this._alias = "char";
        }
        public override bool CanLoadFrom(object data)
        {
            return data is char;
        }
        public override void DirectLoad(MEFEditor.ExtensionPoints.IExecInfo info, object data)
        {
            // Stores the char object as is under the value data field key.
            info.SetData(".mefeditor.value-dataField", data);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
