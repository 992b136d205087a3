using System.Collections.Generic;
using Mono.Cecil;
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    partial class IEnumerableDefinition : RuntimeTypeDefinition
    {

        public IEnumerableDefinition()
            : base()
        {
            _rawName = "System.Collections.Generic.IEnumerable<T>";

            var @getEnumerator = new NativeInvokeInfo(_getEnumerator, "IEnumerator<T>");
            _methodDefinitions = new IMethodDefinition[] { new NativeMethodDefinition("GetEnumerator", @getEnumerator) };
        }

        /// <summary>
        /// Any sequence of instances can be loaded; DirectLoad stores it unchanged under the shared
        /// value key.
        /// </summary>
        public override bool CanLoadFrom(object data)
        {
            return data is IEnumerable<IInstance>;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            info.SetData(".mefeditor.value-dataField", data );
        }

        /// <summary>
        /// Nothing needs registering ahead of time for this type.
        /// </summary>
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
           
            return true;//nothing to do
        }
    }
   

}
