/*
 * Exported runtime definition for System.Type that keeps a type's full name and IType in instance
 * data and exposes get_FullName as a string instance. Instances load either from an IType or from
 * a full-name string, which is resolved through the context.
 */
using System;
using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;


namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class TypeDefinition : RuntimeTypeDefinition
    {
        public TypeDefinition() : base()
        {
            _rawName = typeof(Type).FullName;

            NativeInvokeInfo get_Fullname = Create(_getFullname, "System.String");
            AddMethod("get_FullName", get_Fullname, false);
        }


        internal IInstance _getFullname(IExecInfo info) 
        {
            return info.InstanceCreator.CreateInstance("System.String", info.GetData("Fullname"));
        }

        public override bool CanLoadFrom(object data)
        {
            return data is IType || data is string;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            string fullname;
            IType type;

            // Given an IType, the name is read from it; given a string such as "System.String",
            // the type is looked up with Context.FindType. Both data keys are set in either case.
            if (data is IType)
            {
                type = data as IType;
                fullname = type.FullName;
            }
            else
            {
                fullname = data as string;
                type = info.Context.FindType(fullname);
            }
            info.SetData("Fullname", fullname);
            info.SetData("IType", type);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
    }
}
