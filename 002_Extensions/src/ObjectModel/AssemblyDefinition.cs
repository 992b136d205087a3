/*
 * Exported runtime definition for System.Reflection.Assembly that lets interpreted code obtain
 * assembly instances. GetExecutingAssembly and GetCallingAssembly share one static native method
 * that returns the assembly of the calling method's context type. GetAssembly takes a System.Type
 * instance and returns the assembly of the IType stored in its data. DirectLoad stores raw
 * IAssembly data as the wrapped value of each assembly instance.
 */
using System.Reflection;
using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;


namespace Extensions.ObjectModel
{
    [Export(typeof(ITypeDefinition))]
    class AssemblyDefinition : RuntimeTypeDefinition
    {
        public AssemblyDefinition()
        {
            _rawName = typeof(Assembly).FullName;

            NativeInvokeInfo overloadedConstructorA = Create(_getCallingAssembly, _rawName);
            overloadedConstructorA.IsStatic = true;

            NativeInvokeInfo overloadedConstructorB = Create(_getAssembly, _rawName, "System.Type");
            overloadedConstructorB.IsStatic = true;

            AddMethod("GetExecutingAssembly", overloadedConstructorA, false);
            AddMethod("GetCallingAssembly", overloadedConstructorA, false);
            AddMethod("GetAssembly", overloadedConstructorB, false);
        }


        /// <summary>
        /// Argument 0 is null-checked first; its IType is read from the "IType" data key that
        /// TypeDefinition.DirectLoad sets.
        /// </summary>
        internal IInstance _getAssembly(IExecInfo info) 
        {
            Tools.TestNullArg(0, "type", info);

            IInstance arg = info.CallInfo.Arguments[0].Instance;
            IType argType = arg.GetData("IType") as IType;

            return info.InstanceCreator.CreateInstance( _rawName, argType.Assembly);
        }

        internal IInstance _getCallingAssembly(IExecInfo info)
        {
            // Both registered names route here, so the executing and calling assembly are the
            // same: the assembly of the type whose method made the call.
            IType callerType = info.CallInfo.CallingMethodContext.ContextType;

            return info.InstanceCreator.CreateInstance(_rawName, callerType.Assembly);
        }
        public override bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime)
        {
            return true;
        }

        public override bool CanLoadFrom(object data)
        {
            return data is IAssembly;
        }

        public override void DirectLoad(IExecInfo info, object data)
        {
            info.SetData("WrappedValue", data); 
        }
    }
}
