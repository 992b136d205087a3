using MEFEditor.ExtensionPoints;
using System;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Models Lazy&lt;T,TMetaData&gt; over Lazy&lt;T&gt;. It uses the same storage key, so the
    /// Lazy&lt;T&gt; routines read the same data.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    class LazyWithMetaDefinition : RuntimeTypeDefinition
    {
        public LazyWithMetaDefinition()
		{
			_rawName = "System.Lazy<T,TMetaData>";
			_baseType = "System.Lazy<T>";
            var getMetadata= Create(_getMetadata,"TMetaData");

            AddMethod("get_Metadata", getMetadata);
		}

        IInstance _getMetadata(IExecInfo info)
        {
            var storage=LazyDefinition.GetStorage(info);
            // Returned as stored and may be null. Reading it never runs the value loader.
            return storage.Metadata;
        }


        public override bool CanLoadFrom(object data)
        {
            return data != null && data is ValueWithMetadata;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            info.SetData(LazyDefinition.StorageProperty, data);
        }




        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
