/*
 * Method info built from a resolved method definition: signature, access and the virtual,
 * constructor and static flags come from the wrapped definition, while parameters info and return
 * type come from the resolved one.
 */
using System;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Internals
{
    internal class InternalMethodInfo : IMethodInfo
    {
        public Access Access { get; private set; }
        public string Signature { get; private set; }
        public IParametersInfo ParametersInfo { get; private set; }
        public string ReturnType { get; private set; }
        public bool IsVirtual { get; private set; }

        public InternalMethodInfo( Primitives.ResolvedMethodDefinition resolvedDefinition )
        {
            var definition = resolvedDefinition.WrappedMethod;
            Signature = definition.RawName;            
            Access = definition.Access;
            ParametersInfo = new InternalParametersInfo( resolvedDefinition );
            ReturnType = resolvedDefinition.ReturnType;
            // An empty return type is rejected with ArgumentException, so no instance is built
            // with an empty ReturnType.
            if( ReturnType == "" ) throw new ArgumentException( "definition.ReturnType cannot be empty" );
            IsVirtual = definition.IsVirtual;
            IsConstructor = definition.IsConstructor;
            IsStatic = definition.IsStatic;
        }
        
        public bool IsConstructor { get; private set; }

        public override string ToString()
        {
            // For example, signature Foo with return type System.Int32 gives "Method: Foo, returns
            // System.Int32".
            return string.Format( "Method: {0}, returns {1}", Signature, ReturnType );
        }
        public bool IsStatic { get; private set; }
    }
}
