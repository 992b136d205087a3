using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Extensions.Globals.Primitives;
using Mono.Cecil;




namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class ComposablePartCatalogCollectionDefinition : RuntimeTypeDefinition
    {
        /// <summary>
        /// Key under which each collection instance keeps its list of added catalog instances.
        /// </summary>
        const string DataProperty = "_Data";
        /// <summary>
        /// Key for the instance that receives added catalogs as logical children; dataLoader stores
        /// it.
        /// </summary>
        string ParentProperty;

        public ComposablePartCatalogCollectionDefinition()
         : base()
        {
            ParentProperty = "_Parent";
            _interfaces = new string[] { Tools.Collection_ComposablePartCatalog };
            _rawName = Tools.ComposablePartCatalogCollection;
 
            var @add = new NativeInvokeInfo(_add, "System.Void", new string[] { Tools.ComposablePartCatalog });
            var @remove = new NativeInvokeInfo(_remove, "System.Void", new string[] { Tools.ComposablePartCatalog });
            
            _methodDefinitions = new IMethodDefinition[] {
                 new NativeMethodDefinition("Add", @add), 
                 new NativeMethodDefinition("Remove", @remove), 
            };
        }

        /// <summary>
        /// Records the argument in the data list and also shows it as a logical child of the
        /// parent, so the editor can offer to remove it.
        /// </summary>
        private IInstance _add(IExecInfo info)
        { 
            var data = getData(info);
            data.Add(info.CallInfo.Arguments[0].Instance);

            addLogicalChild(info, 0);
            return null;
        }
        private IInstance _remove(IExecInfo info)
        {
            var data = getData(info);
            data.Remove(info.CallInfo.Arguments[0].Instance);
            return null;
        }



        /// <summary>
        /// Without call editations the child is added with a null remove provider.
        /// </summary>
        private void addLogicalChild(IExecInfo info, int child)
        {
            IRemoveProvider removeProvider = null;
            var ce = info.CallInfo.CallEditations;

            if (ce != null)
                removeProvider = ce.ArgumentRemover(child);//argument remover

            addLogicalChild(info.CallInfo.Arguments[child].Instance, removeProvider, info);

        }
        /// <summary>
        /// Relies on the parent stored under ParentProperty, so dataLoader has to run before any
        /// Add.
        /// </summary>
        private void addLogicalChild(IInstance child, IRemoveProvider removeProvider,IExecInfo info)
        {
       
            var parent = info.GetData(ParentProperty) as IInstance;
            parent.Editations.AddChild(child, removeProvider);
        }
        private void removeLogicalChild(IExecInfo info, int child)
        {
            var parent = getParent(info);
            parent.Editations.RemoveChild(info.CallInfo.Arguments[child].Instance);
        }





        /// <summary>
        /// dataLoader casts with "as", so only LoadingData may be accepted here.
        /// </summary>
        public override bool CanLoadFrom(object data)
        {
            return data is LoadingData;
        }
        public override void DirectLoad(IExecInfo info, object data)
        {
            dataLoader(info, data);
        }

        private void dataLoader(IExecInfo execInfo, object obj)
        {
            var data = obj as LoadingData;
            var dl = getData(execInfo);
            // Stored before the loop because addLogicalChild reads the parent back from this key.
            execInfo.SetData(ParentProperty, data.Parent);

            foreach (var item in data.Items)
            {
                dl.Add(item.Instance);
                addLogicalChild( item.Instance,item.RemoveProvider,execInfo);
                
               
            }
        }
    
        /// <summary>
        /// Creates and stores an empty list on first use, so callers never get null.
        /// </summary>
        private List<IInstance> getData(IExecInfo info)
        {
            var result = GetData(info.This);
            if (result == null)
            {
                result = new List<IInstance>();
                info.SetData(DataProperty, result);
            }
            return result;
        }
        private IInstance getParent(IExecInfo info)
        {
            return info.GetData(ParentProperty) as IInstance;
        }
        /// <summary>
        /// Returns null when no list has been stored for the instance yet.
        /// </summary>
        public static List<IInstance> GetData(IInstance instance)
        {
            var result = instance.GetData(DataProperty) as List<IInstance>;
            return result;
        }
        
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
           
            return true;
        }
    }


}
