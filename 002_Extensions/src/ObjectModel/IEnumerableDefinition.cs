using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Implements the System.Collections.Generic.IEnumerable<T> interface 
    /// that defines the IEnumerable<T> interfaces.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    class IEnumerableDefinition : RuntimeTypeDefinition
    {
        /// <summary>
        /// Instantiates the IEnumerableDefinition class.
        /// </summary>
        public IEnumerableDefinition()
        {
            _rawName = "System.Collections.Generic.IEnumerable<T>";
            var getEnumerator = Create(new NativeInstructions(_getEnumerator), "IEnumerator<T>");
            // GetEnumerator is registered with the final flag cleared, matching the
            // CompositionBatch registrations.
            AddMethod("GetEnumerator", getEnumerator, false);
        }

        /// <summary>
        /// Returns the enumerator for this current instance.
        /// </summary>
        /// <param name="info">An execution info that holds the native context.</param>
        /// <returns>An instance object that represents the enumerator.</returns>
        internal IInstance _getEnumerator(IExecInfo info)
        {
            // The enumerator is always the interpreter's Null instance.
            return info.InstanceCreator.Null;
        }

        /// <summary>
        /// Returns true if this instance can load data contained by data parameter. 
        /// </summary>
        /// <param name="data">Data to test for direct allocation.</param>
        /// <returns>True if data can be loaded in the corresponding direct way.</returns>
        public override bool CanLoadFrom(object data)
        {
            // Any sequence of interpreter instances can be loaded directly, whatever its concrete
            // collection type.
            return data is IEnumerable<IInstance>;
        }

        /// <summary>
        /// Loads the given data into this current instance.
        /// </summary>
        /// <param name="info">An execution info that contains the current computing context.</param>
        /// <param name="data">Data to load. If data has implemented this particular instance
        /// then it can be taken directly to this instance.</param>
        public override void DirectLoad(IExecInfo info, object data)
        {
            // The sequence is stored by reference under this key and is not copied, and this key
            // differs from the _Data key used by ICollectionDefinition.
            info.SetData(".mefeditor.value-dataField", data);
        }

        /// <summary>
        /// Preloads all required routines to the given assembly or connection.
        /// </summary>
        /// <param name="connector">An assembly to load to.</param>
        /// <param name="runtime">A connection to load to.</param>
        /// <returns>True if success, otherwise false.</returns>
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
