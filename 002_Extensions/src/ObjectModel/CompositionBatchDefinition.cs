using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Implements essential methods and functions of the 
    /// System.ComponentModel.Composition.Hosting.CompositionBatch class.
    /// </summary>
    [Export(typeof(MEFEditor.ExtensionPoints.ITypeDefinition))]
    class CompositionBatchDefinition : RuntimeTypeDefinition
    {
        /// <summary>
        /// The identifier that denotes the ToRemove property.
        /// </summary>
        public const string ToRemoveProperty = "_Remove";

        /// <summary>
        /// The identifier that denotes the ToAdd property.
        /// </summary>
        public const string ToAddProperty = "_Add";

        /// <summary>
        /// Instantiates a new CompositionBatchDefinition class.
        /// </summary>
        public CompositionBatchDefinition()
        {
            // this is already fully qualified
            _rawName = typeof(CompositionBatch).FullName; 

            // Both part operations accept any object, and nulls are rejected at call time by
            // TestNullArg.
            NativeInvokeInfo addMethod = Create(new NativeInstructions(_addPart), "System.Void", "System.Object");
            NativeInvokeInfo removeMethod = Create(new NativeInstructions(_removePart), "System.Void", "System.Object");
            // The constructor returns an instance of the batch type itself and takes no
            // parameters.
            NativeInvokeInfo ctor = Create(new NativeInstructions(_ctorParamLess), _rawName);
            ctor.IsConstructor = true;

            AddMethod("AddPart", addMethod, false);
            AddMethod("RemovePart", removeMethod, false);
            // The constructor is registered under the type's simple name.
            AddMethod("CompositionBatch", ctor, false);
        }

        /// <summary>
        /// An entry point for creation of new CompositionBatch instances.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <returns>An instance object.</returns>
        internal IInstance _ctorParamLess(IExecInfo info)
        {
            // init fields
            initData(info);
            // The constructor returns the instance being constructed rather than Void.
            return info.This;
        }

        /// <summary>
        /// Adds an part to the batch.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <returns>An instance object.</returns>
        internal IInstance _addPart(IExecInfo info)
        {
            // remove from remove map and add it to the important add map
            Tools.TestNullArg(0, "part to add", info);
            var arg = info.CallInfo.Arguments[0].Instance;
            // The sets keep a part in at most one of the two sets, so the most recent AddPart or
            // RemovePart wins. Adding a part twice has no further effect.
            var adder = getToAdd(info);
            adder.Add(arg);
            var remover = getToRemove(info);
            // Removing from the remove set cancels an earlier RemovePart for the same part.
            remover.Remove(arg);
            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Removes an part from the batch.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <returns>An instance object.</returns>
        internal IInstance _removePart(IExecInfo info)
        {
            // remove from add map and add it to the remove map
            Tools.TestNullArg(0, "part to remove", info);
            var arg = info.CallInfo.Arguments[0].Instance;
            var adder = getToAdd(info);
            // Removing from the add set cancels an earlier AddPart for the same part.
            adder.Remove(arg);
            var remover = getToRemove(info);
            remover.Add(arg);
            return info.InstanceCreator.Void;
        }

        /// <summary>
        /// Sets all fields of the CompositionBatch.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        private void initData(IExecInfo info)
        {
            // Both sets are created here so they exist even if the batch is never changed.
            getToRemove(info);
            getToAdd(info);
        }

        /// <summary>
        /// Returns the hashset of instances to remove.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <returns>The hashset of all instances to remove.</returns>
        private HashSet<IInstance> getToRemove(IExecInfo info)
        {
            return getData(info, ToRemoveProperty);
        }

        /// <summary>
        /// Returns the hashset of instances to add.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <returns>The hashset of all instances to add.</returns>
        private HashSet<IInstance> getToAdd(IExecInfo info)
        {
            return getData(info, ToAddProperty);
        }

        /// <summary>
        /// Returns raw data by the given propertyName from the info object.
        /// </summary>
        /// <param name="info">An execution info holding the native context.</param>
        /// <param name="propertyName">The name of the stored data.</param>
        /// <returns>The hashset stored under the given name.</returns>
        private HashSet<IInstance> getData(IExecInfo info, string propertyName)
        {
            // A stored value of another type is replaced by a new empty set instead of causing an
            // error.
            var data = info.GetData(propertyName) as HashSet<IInstance>;
            if (data == null)
            {
                data = new HashSet<IInstance>();
                info.SetData(propertyName, data);
            }
            return data;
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
