using MEFEditor.ExtensionPoints;
using System;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Models System.Lazy&lt;T&gt; for analysis. The instance keeps a ValueWithMetadata under
    /// StorageProperty.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    class LazyDefinition : RuntimeTypeDefinition
    {
        internal const string StorageProperty = "_storage";

        public LazyDefinition()
		{
	        _rawName = "System.Lazy<T>";
	        _baseType = "System.Object";
            // get_Value returns T and get_IsValueCreated returns System.Boolean.
            var getValueII = Create(_getValue, "T");
            var isValueCreatedII = Create(_isValueCreated, "System.Boolean");
            
	        AddMethod("get_Value",getValueII );
            AddMethod("get_IsValueCreated", isValueCreatedII);


		}


        public override bool CanLoadFrom(object data)
        {
            return data != null && data is ValueWithMetadata;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
           info.SetData(StorageProperty, data);
        }

        IInstance _isValueCreated(IExecInfo info)
        {

            // Tests only that storage is present, so the loader may not have run yet.
            return info.InstanceCreator.CreateInstance("bool", info.GetData(StorageProperty) != null);
        }

        IInstance _getValue(IExecInfo info)
        {
            return GetStorage(info).Value;

        }


        /// <summary>
        /// Returns null when the data is missing or is not a ValueWithMetadata. Also used by
        /// LazyWithMetaDefinition.
        /// </summary>
        internal static ValueWithMetadata GetStorage(IExecInfo info)
        {
            var store = info.GetData(StorageProperty) as ValueWithMetadata;
            return store;
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
           
        }

    }
}
