using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Implements the System.Collections.Generic.ICollection<T> interface 
    /// that defines the ICollection<T> interfaces.
    /// </summary>
    [Export(typeof(MEFEditor.ExtensionPoints.ITypeDefinition))]
    class ICollectionDefinition : RuntimeTypeDefinition
    {
        /// <summary>
        /// The identifier that denotes the data field within an instance.
        /// </summary>
        const string DataProperty = "_Data";

        /// <summary>
        /// Instantiates the ICollectionDefinition class.
        /// </summary>
        public ICollectionDefinition()
        {
            // The generic parameter name T is reused as the element type in the signatures created
            // below.
            _rawName = "System.Collections.Generic.ICollection<T>";

            // Each native routine takes its argument types after the return type, so Add and
            // Remove expect one T argument.
            var addMethod = Create(new NativeInstructions(_add), "System.Void", "T");
            var removeMethod = Create(new NativeInstructions(_remove), "System.Boolean", "T");
            var getCount = Create(new NativeInstructions(_getCount), "System.Int32");

            // item getter and setter
            var set_itemMethod = Create(new NativeInstructions(_setItem), "System.Void", "T", "System.Int32");
            var get_itemMethod = Create(new NativeInstructions(_getItem), "T", "System.Int32");

            // All five methods are registered with the final flag set, unlike the CompositionBatch
            // and IEnumerable registrations.
            AddMethod("Add", addMethod, true);
            AddMethod("Remove", removeMethod, true);
            AddMethod("get_Count", getCount, true);

            AddMethod("get_Item", get_itemMethod, true);
            AddMethod("set_Item", set_itemMethod, true);
        }

        /// <summary>
        /// Sets the element of the collection at the given index.
        /// </summary>
        /// <param name="info">An execution info that holds the native context. It also holds
        /// the index parameter as last argument.</param>
        /// <returns>A void instance.</returns>
        internal IInstance _setItem(IExecInfo info)
        {
            // The index is validated before any write, so setting an index equal to Count throws
            // instead of appending.
            int index = getIndex(info);
            var data = getData(info);
            // Argument 0 is the value being stored, and the index is argument 1.
            data[index] = info.CallInfo.Arguments[0].Instance;
            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Returns the element of the collection at the given index.
        /// </summary>
        /// <param name="info">An execution info that holds the native context. It also holds
        /// the index parameter as last argument.</param>
        /// <returns>The element at the given index.</returns>
        internal IInstance _getItem(IExecInfo info)
        {
            int index = getIndex(info);
            var data = getData(info);

            // getIndex has already rejected negative indexes and indexes at or beyond Count, so
            // this lookup cannot throw.
            return data[index];
        }

        /// <summary>
        /// Inserts a new item into the collection.
        /// </summary>
        /// <param name="info">An execution info holding the native context of this routine.</param>
        /// <returns>A void instance.</returns>
        internal IInstance _add(IExecInfo info)
        {
            var data = getData(info);
            // Duplicates are allowed because the backing store is a List.
            data.Add(info.CallInfo.Arguments[0].Instance);
            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="info">An execution info holding the native context of this routine.</param>
        /// <returns>A bool instance, true when the item was found and removed.</returns>
        internal IInstance _remove(IExecInfo info)
        {
            var data = getData(info);
            // Only the first matching instance is removed, and removing an absent item does
            // nothing.
            bool removed = data.Remove(info.CallInfo.Arguments[0].Instance);
            return info.InstanceCreator.CreateInstance("bool", removed);
        }

        /// <summary>
        /// Returns the current count of the collection.
        /// </summary>
        /// <param name="info">An execution info that holds the native context.</param>
        /// <returns>The current count of the collection.</returns>
        internal IInstance _getCount(IExecInfo info)
        {
            // Reading the count on a fresh instance creates the empty list and returns 0.
            return info.InstanceCreator.CreateInstance("int", getData(info).Count);
        }

        /// <summary>
        /// Returns the current index extracted from the given info.
        /// </summary>
        /// <param name="info">An execution info holding the arguments..</param>
        /// <returns>The extracted index.</returns>
        private int getIndex(IExecInfo info)
        {
            // validate and obtain index
            var args = info.CallInfo.Arguments;
            // The index is always taken from the last argument, whatever the argument count.
            var argIndex = args.Last();
            object val = argIndex.Instance.Value;
            // A boxed non-int value, such as a long or a string, is rejected rather than
            // converted.
            if (!(val is int))
                throw new InterpretingException("Cannot get index from given argument", null);
            int index = (int)val;
            var data = getData(info);
            // The valid range is 0 to Count - 1, so every index access fails on an empty
            // collection.
            if (index < 0 || index >= data.Count)
                throw new InterpretingException("Index is out of range", null);
            return index;
        }

        /// <summary>
        /// Returns the data held by the this instance.
        /// </summary>
        /// <param name="info">An execution info holding the current context.</param>
        /// <returns>The current instance data.</returns>
        private List<IInstance> getData(IExecInfo info)
        {
            // The list is created lazily on first access, so no constructor is needed to
            // initialise the storage.
            var data = info.GetData(DataProperty) as List<IInstance>;
            if (data == null)
            {
                data = new List<IInstance>();
                info.SetData(DataProperty, data);
            }
            return data;
        }

        /// <summary>
        /// Tests the int value field and registers the Add method of the loaded type.
        /// </summary>
        /// <param name="connector">An ITypeLoadingConnector which is used here to 
        /// log error messages and to access the loaded type.</param>
        /// <param name="runtime">An assembly which can be used to inject or modify
        /// code.</param>
        /// <returns>True is successful, false otherwise</returns>
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            // load primitive int type
            bool success = TestValueField<int>(0, connector, null);
            // The routines depend on int instances for the count and the index, so without int
            // support nothing is registered.
            if (!success)
            {
                connector.Log(LogLevels.Error,
                    "Cannot inject int type definition", null);
                return false;
            }

            // This takes the first Add overload and assumes at least one exists; it is the
            // overload registered above.
            var index = connector.LoadedType.GetOverloads("Add")[0];
            string fullName = connector.LoadedType.FullName;
            // The Add overload is recorded under the full type name so that it can be found later
            // for this collection type.
            Tools.RegisterICollectionAdd(fullName, index);
            return true;
        }
    }
}
