/*
 * MEF exports this runtime type definition for ComposablePartCatalog. It adds a native get_Parts
 * method that returns an object array built from the "_Parts" data of the call. When the type is
 * preloaded, the first get_Parts overload of the loaded type is registered with Tools.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using Extensions.ObjectModel;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.CodeInstructions;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.ObjectModel
{
   [Export(typeof(ITypeDefinition))]
    class ComposablePartCatalogDefinition : RuntimeTypeDefinition
    {
        public ComposablePartCatalogDefinition()
        {
            _rawName = typeof(ComposablePartCatalog).FullName;
            var arrGetParts = Create(new NativeInstructions(_Parts), "System.Array<System.Object,1>");
            AddMethod("get_Parts", arrGetParts,true);
        }

        internal IInstance _Parts(IExecInfo info)
        {
            var parts = info.GetData("_Parts") as IEnumerable<IInstance>;
            // Missing "_Parts" data, or data that is not an instance sequence, gives an empty
            // parts array.
            if (parts == null) parts = new IInstance[] { };
            return Tools.CreatePartsInstance(info, parts);
        }

       public override bool  PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            var type = connector.LoadedType;
            // Index 0 takes the first overload; an empty overload list would throw here.
            IMethodInfo getParts = (type.GetOverloads("get_Parts")[0]);
            Tools.RegisterGetParts(getParts);
            return true;
        }
    }
}
