using System;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// Models System.Type, and it can be loaded from an IType or from a type name string.
    /// </summary>
    [Export(typeof(ITypeDefinition))]
    internal class TypeDefinition : RuntimeTypeDefinition
    {
        #region RuntimeTypeDefinition Members

        public TypeDefinition()
            : base()
        {
            this._rawName = typeof(Type).FullName;
            this.AddMethod("get_FullName", Create(new NativeInstructions(_fullname), "System.String"), false);
        }

        private IInstance _fullname(IExecInfo info)
        {
            return info.InstanceCreator.CreateInstance("System.String", info.GetData("Fullname"));
        }


        /// <summary>
        /// For string data the IType comes from the context lookup, while Fullname keeps the given
        /// string.
        /// </summary>
        public override void DirectLoad(IExecInfo info, object data)
        {
            string fullname;
            IType type;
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

        public override bool CanLoadFrom(object data)
        {
            return (data is IType || data is string);
        }

        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }
        #endregion
    }
}
