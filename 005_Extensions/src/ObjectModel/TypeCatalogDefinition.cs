using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Extensions.Interpreting.Editations;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    internal class TypeCatalogDefinition : RuntimeTypeDefinition
    {
        #region TypeCatalogDefinition Members

        /// <summary>
        /// The constructor accepts any number of Type arguments, and each one becomes a component
        /// instance of that type.
        /// </summary>
        public TypeCatalogDefinition()
        {
            this._rawName = typeof(TypeCatalog).FullName;
            this._baseType = Tools.ComposablePartCatalog;

            NativeInvokeInfo construct = new NativeInvokeInfo(new NativeInstructions(_construct), RawName,typeof(Type).FullName);
            construct.IsConstructor = true;
            construct.SetParametric();
            this._methodDefinitions = new IMethodDefinition[] { new NativeMethodDefinition(nameof(TypeCatalog),construct,false)};
        }

        private IInstance _construct(IExecInfo info)
        {
            List<IInstance> components = new List<IInstance>();
            int argPos = 0;
            ICallInfo cInfo = info.CallInfo;
            // Editations exist only while analyzing, so without them components are created
            // without remove, exclude or position data.
            ICallEditations cEdits = info.CallInfo.CallEditations;
            foreach (IArgumentInfo arg in cInfo.Arguments)
            {
                IInstance val = arg.Instance;
                IType iType = val.GetData("IType") as IType;
                IInstance component = info.InstanceCreator.CreateInstance(iType);
                if (cEdits != null)
                {
                    IRemoveProvider remove = cEdits.ArgumentRemover(argPos);
                    // argPos advances only when editations exist, because that is the only place
                    // it is read.
                    argPos++;
                    remove.IsOptional = true;
                    info.This.Editations.AddChild(component, null);
                    component.Editations.AddEditation(createExlcudeEditation(remove));
                    component.Editations.SetCreationPosition(remove.ReadStart);
                }
                components.Add(component);
            }
            info.SetData("_Parts", components);
            if (cEdits != null)
            {
                setAddComponentEdit(info,cEdits);
            }
            return info.This;
        }

        private IEditation createExlcudeEditation(IRemoveProvider remProvider)
        {
            return new RemovingEditation("Exclude from TypeCatalog",remProvider.RemStart,remProvider.RemEnd);
        }

        private void setAddComponentEdit(IExecInfo info, ICallEditations callEdits)
        {
            // The writer targets the position after the last argument, so an added type is
            // appended as a new argument.
            IWriter writer = callEdits.ArgumentWriter(info.CallInfo.Arguments.Length);
            IContext upContext = info.CallInfo.CallingMethodContext;
            if (writer == null || upContext == null)
                return;
            WriteEditation edit = new WriteEditation("Add component type", new WriteDataProvider(() => getType(writer, upContext)), writer);
            info.This.Editations.AddEditation(edit);
        }

        private object getType(IWriter writer, IContext context)
        {
            ComponentTypeDialog dialog = new ComponentTypeDialog(context.ContextType.Assembly);
            dialog.ShowDialog();
            // Cancelling the dialog yields null, so nothing is written.
            return dialog.Result == null ? null : writer.Language.TypeOf(dialog.Result, context);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            connector.AddStaticEditation("Add TypeCatalog", null);
            return true;
        }

        #endregion
    }
}
