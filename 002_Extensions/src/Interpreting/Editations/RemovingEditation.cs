/*
 * An editation that removes the source between two stored positions. It is active from
 * construction. The positions are mapped through the incoming transformation before the removal is
 * built, so earlier edits in the chain shift them.
 */
using MEFEditor.ExtensionPoints;
using Mono.Cecil.Cil;

namespace Extensions.Interpreting.Editations
{
    class RemovingEditation : IEditation
    {
        public RemovingEditation( string menuEntry, IPosition from, IPosition to )
        {
            _from = from;
            _to = to;
            MenuEntry = menuEntry;
            IsActive = true;
        }

        IPosition _from;
        IPosition _to;
        #region Implementation of IEditation

        public bool IsActive { get; set; }

        public string MenuEntry { get; private set; }

        public IEditTransformation MakeTransformation( IEditTransformation origTransf )
        {
            // The removal is chained onto origTransf, which is also passed along.
            return StandardTransformations.Remove( origTransf.Map( _from ), origTransf.Map( _to ), origTransf );
        }

        #endregion
    }
}
