/*
 * Offers a menu editation that inserts code creating a new object of a given type at a fixed write
 * position. MakeTransformation first gathers constructor arguments from an optional creator. It
 * then asks the user for a variable name through a modal dialog, lets the position's language
 * build the creation statement and writes it as a line through the standard write transformation.
 * A refusal at any of these steps yields null instead of a transformation.
 */
using System.Windows;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Editations
{
    class CreateObjectEditation : IEditation
    {                
        public CreateObjectEditation( string menuEntry, IPosition writePos, IType createdType, ArgsCreator creator, IContext context )
        {
            _writePos = writePos;
            _context = context;
            _creator = creator;
            _createdType = createdType;                            
           
            MenuEntry = menuEntry;
        }

        public bool IsActive { get { return true; } }

        #region MenuEntry
        public string MenuEntry { get; private set; }
        #endregion MenuEntry

        public IEditTransformation MakeTransformation( IEditTransformation origTransf )
        {
            var lng = _writePos.Language;

            object[] args = null;
            // Without a creator, args stays null and is passed to CreateObject as is; a creator
            // that returns null, or any null argument, cancels the edit.
            if( ( _creator != null ) )
            {
                args = _creator.Invoke( _createdType, lng );
                if( args == null )
                    return null;
                foreach( object arg in args )
                    if( arg == null )
                        return null;
            }

            var varName = VariableNameProvider.GetValidVariable( _context, _createdType );
            if( varName == null ) return null;
            
            var instantiation = _writePos.Language.CreateObject( varName, _createdType, args, _context );
            instantiation = lng.Line( instantiation );
            return ExtensionPoints.StandardTransformations.Write( _writePos, origTransf, instantiation );
        }

        private IPosition _writePos;
        private IContext _context;
        private ArgsCreator _creator;
        private IType _createdType;        
    }
    static class VariableNameProvider
    {
        public static string GetValidVariable( IContext context, IType varType )
        {
            var dialog = new VariableNameDialog( context, varType );
            // ShowDialog blocks until the user closes the dialog; Result is read afterwards and
            // may be null, which MakeTransformation treats as a cancel.
            dialog.ShowDialog();
            dialog.Close();
            return dialog.Result;
        }
    }
}
