/*
 * Defines a public, non-virtual constructor without parameters for a code element, named after the
 * element and returning its full name. Its invoke info runs _ctor natively, which records the
 * creation position on the new instance and returns that instance itself.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Editations;
using MEFEditor.Main.ObjectModel;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    internal class ParamLessConstructor : IMethodDefinition, IInvokeSettableDefinition
    {
        public ParamLessConstructor( EnvDTE.CodeElement containingDefinition, bool isStatic )
        {           
            Access = Access.Public;
            ReturnType = containingDefinition.FullName;
            IsStatic = isStatic;
            IsVirtual = false;
            IsOverride = false;

            InvokeInfo = new NativeInvokeInfo( new NativeInstructions( _ctor ), ReturnType, new string[ 0 ] );
            RawName = containingDefinition.Name;

            // If no language definition exists for the element's language, the creation position
            // stays null and _ctor passes null on.
            var lng = ObjectModelManager.GetLanguageDefinition( containingDefinition.Language );
            if( lng == null ) return;
            // Position at offset 0, with the code element as its source.
            _creationPosition = new DefaultPosition( lng, 0, containingDefinition );
        }

        private IInstance _ctor( IExecInfo info )
        {
            info.This.Editations.SetCreationPosition( _creationPosition );
            return info.This;
        }

        public string RawName { get; private set; }
        public string ReturnType { get; private set; }
        public bool IsStatic { get; private set; }
        public bool IsVirtual { get; private set; }
        public bool IsOverride { get; private set; }
        public bool IsConstructor { get { return true; } }
        /// <summary>
        /// Parameters is null here, not an empty array.
        /// </summary>
        public IParameter[] Parameters { get { return null; } }

        public IInvokeInfo InvokeInfo { get; set; }
        public Access Access { get; set; }

        private IPosition _creationPosition;
    }
}
