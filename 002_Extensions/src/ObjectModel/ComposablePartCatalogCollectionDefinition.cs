/*
 * Describes the interpreted collection of composable part catalogs, with Add and Remove as native
 * methods. The list of catalogs is stored on the instance under "_Data" and created on first use.
 * The owning instance is stored under "_Parent" and is told about each catalog added or removed,
 * so the editor can show it as a child. A collection can also be filled directly from LoadingData,
 * which sets the parent first and then adds each item with its remove provider. After the parent's
 * aggregate catalog has been composed, any change only records a warning and still goes ahead.
 */
using System;
using System.Collections.Generic;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition.Hosting;
using Extensions.Globals.Primitives;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    internal class ComposablePartCatalogCollectionDefinition : RuntimeTypeDefinition
    {
        public const string DataProperty = "_Data";
        public const string ParentProperty = "_Parent";
        public ComposablePartCatalogCollectionDefinition()
        { 
            _interfaces = new[] { Tools.Collection_ComposablePartCatalog };
            _rawName = Tools.ComposablePartCatalogCollection;

            // Add and Remove both take one composable part catalog and return nothing.
            NativeInvokeInfo ctor = base.Create(_add, "System.Void", Tools.ComposablePartCatalog);
            NativeInvokeInfo get = base.Create(_remove, "System.Void", Tools.ComposablePartCatalog);

            base.AddMethod("Add", ctor, true);
            base.AddMethod("Remove", get, true);
        }

        /// <summary>
        /// Adds the first argument to the catalog list and shows it as a child of the parent. The
        /// remove provider comes from the call's editations when there are any.
        /// </summary>
        internal IInstance _add(IExecInfo info)
        {
            //Validation here
            Tools.TestNullArg(0, "added catalog", info);
            // Checked before the list changes; it only records a warning and never stops the add.
            testChangeError(info, "adding catalog");
            var data = getData(info);
            data.Add(info.CallInfo.Arguments[0].Instance);
            addLogicalChild(info, 0);
            return info.InstanceCreator.Void;
        }




        /// <summary>
        /// Removes the first argument from the list and from the parent's children.
        /// </summary>
        internal IInstance _remove(IExecInfo info)
        {
            //Validation
            Tools.TestNullArg(0, "removed catalog", info);
            testChangeError(info, "removing catalog");

            var data = getData(info);
            data.Remove(info.CallInfo.Arguments[0].Instance);
            removeLogicalChild(info, 0);
            return info.InstanceCreator.Void;
        }

        private void addLogicalChild(IExecInfo info, int child)
        {
            IRemoveProvider removeProvider = null;
            var editations = info.CallInfo.CallEditations;
            // Without call editations the child is added with no remove provider.
            if (editations != null)
                removeProvider = editations.ArgumentRemover(child);

            addLogicalChild(
                info.CallInfo.Arguments[child].Instance, 
                removeProvider,
                info);
        }

        private void addLogicalChild(IInstance child, IRemoveProvider removeProvider, IExecInfo info)
        {
            // The parent must have been stored under "_Parent" before any child is added.
            var parent = info.GetData(ParentProperty) as IInstance;
            parent.Editations.AddChild(child, removeProvider);
        }
            
        private void removeLogicalChild(IExecInfo info, int child)
        {
            var parent = getParent(info);
            parent.Editations.RemoveChild(info.CallInfo.Arguments[child].Instance);
        }

        /// <summary>
        /// Direct loading is accepted only for LoadingData.
        /// </summary>
        public override bool CanLoadFrom(object data)
        {
            return data is LoadingData;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            dataLoader(info, data as LoadingData);
        }

        private void dataLoader(IExecInfo info, LoadingData loadingData)
        {
            var instanceList = getData(info);
            // Set before the items are added, because each added child is attached to the parent
            // read from this value.
            info.SetData(ParentProperty, loadingData.Parent);
            foreach (var item in loadingData.Items)
            {
                instanceList.Add(item.Instance);
                addLogicalChild(item.Instance, item.RemoveProvider, info);
            }
        }

        /// <summary>
        /// Returns the current list, or creates an empty one and stores it under "_Data", so
        /// callers always get a list.
        /// </summary>
        private List<IInstance> getData(IExecInfo info)
        {
            var data = GetData(info.This);
            if (data == null)
            {
                data = new List<IInstance>();
                info.SetData(DataProperty, data);
            }
            return data;
        }
        
        private void testChangeError(IExecInfo info, string actionDescription)
        {
            var parent = getParent(info);
            
            // The warning applies only when the parent keeps aggregate catalog reporting and it
            // shows that composition has already run.
            var reporting = parent.GetData("_Reporting") as AggregateCatalogReporting;
            if (reporting == null)
                return;
            if (reporting.WasComposed)
                reporting.AfterComposeError = string.Format(
                    "WARNING: Cannot proceed {0} after composition", actionDescription);
        }

        private IInstance getParent(IExecInfo info)
        {
            return info.GetData(ParentProperty) as IInstance;
        }

        /// <summary>
        /// Returns null when the instance has no catalog list stored yet.
        /// </summary>
        public static List<IInstance> GetData(IInstance instance)
        {
            var data = instance.GetData(DataProperty) as List<IInstance>;
            return data;
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
