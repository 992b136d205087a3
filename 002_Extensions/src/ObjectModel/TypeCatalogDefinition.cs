/*
 * Exported runtime definition for MEF's TypeCatalog. Its constructor turns each System.Type
 * argument into a component instance and stores the list under "_Parts". When the call carries
 * editations, each component gets an exclude editation bound to its argument's remove provider.
 * The catalog also gets an "Add component type" editation that writes a type at the next argument
 * position, and that type is chosen in a dialog over the calling context's assembly.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor.ExtensionPoints;
using Extensions.Interpreting.Editations;


namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class TypeCatalogDefinition : RuntimeTypeDefinition
    {
        public TypeCatalogDefinition()
        { 
            _rawName = typeof(TypeCatalog).FullName;
            _baseType = Tools.ComposablePartCatalog;

            NativeInvokeInfo constructor = Create(_construct, RawName, "System.Type");
            constructor.IsConstructor = true;
            constructor.SetParametric();
            AddMethod("TypeCatalog", constructor, false);
        }


        internal IInstance _construct(IExecInfo info) 
        {
            List<IInstance> parts = new List<IInstance>();
            // This index doubles as the argument index for both the null check and the remover
            // lookup, so it advances exactly once per argument.
            int removeProviderIndex = 0;
            ICallInfo callInfo = info.CallInfo;
            ICallEditations callEdits = info.CallInfo.CallEditations;

            foreach (IArgumentInfo arg in callInfo.Arguments)
            { 
                Tools.TestNullArg(removeProviderIndex, "component type", info);

                IType compType = arg.Instance.GetData("IType") as IType;
                IInstance comp = info.InstanceCreator.CreateInstance(compType);

                if (callEdits != null) 
                {
                    // Argument N pairs with remover N.
                    IRemoveProvider remProvider = callEdits.ArgumentRemover(removeProviderIndex);

                    remProvider.IsOptional = true;
                    // The component is registered as a child of the catalog, and its creation
                    // position is set to where its argument text starts.
                    info.This.Editations.AddChild(comp, null);
                    comp.Editations.AddEditation(createExlcudeEditation(remProvider));
                    comp.Editations.SetCreationPosition(remProvider.ReadStart);

                }

                parts.Add(comp);
                removeProviderIndex++;
            }

            // Parts are stored whether or not editations exist, so every component is listed even
            // when no edits are offered.
            info.SetData("_Parts", parts);

            if (callEdits != null)
                setAddComponentEdit(info, callEdits);

            return info.This;
        }

        private IEditation createExlcudeEditation(IRemoveProvider remProvider)
        {
            string menuEntry = "Exclude from TypeCatalog";
            return new RemovingEditation(menuEntry, remProvider.RemStart, remProvider.RemEnd);
        }

        private void setAddComponentEdit(IExecInfo info, ICallEditations callEdits)
        {
            // Arguments.Length is one past the last argument index, so the writer targets a new
            // trailing argument; with no arguments, this is index 0.
            IWriter referrer = callEdits.ArgumentWriter(info.CallInfo.Arguments.Length);
            IContext context = info.CallInfo.CallingMethodContext;

            // Without a writer there is nowhere to write, and without a context there is no
            // assembly to search, so in either case no add editation is offered.
            if (referrer == null || context == null)
                return;

            WriteEditation addComponentEdit = new WriteEditation(
                "Add component type",
                () => getType(referrer, context),
                referrer
            );

            info.This.Editations.AddEditation(addComponentEdit);
        }

        private object getType(IWriter writer, IContext context)
        {
            // The dialog blocks until it is closed; a null result means no type was chosen, and
            // WriteEditation then builds no transformation.
            ComponentTypeDialog findType = new ComponentTypeDialog(context.ContextType.Assembly);
            findType.ShowDialog();
            if (findType.Result == null)
                return null;
            return writer.Language.TypeOf(findType.Result, context);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            connector.AddStaticEditation("Add TypeCatalog", null);
            return true;
        }
    }
}
