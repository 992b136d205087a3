using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class BoolDefinition : RuntimeTypeDefinition
    {
        public BoolDefinition()
        {
            _alias = "bool";
            _rawName = typeof(bool).FullName;
        }

        /// <summary>
        /// Only boxed bool values can be loaded directly.
        /// </summary>
        public override bool CanLoadFrom(object data)
        {
            return (data is bool);
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            // The value is stored under this key; readers must use the same key.
            info.SetData(".mefeditor.value-dataField", data);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            // Returns true without preloading any routine.
            return true;
        }
    }
}
