using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;


namespace Extensions.Interpreting.Editations
{
    /// <summary>
    /// Edit that removes the source between two positions; it starts active.
    /// </summary>
    class RemovingEditation : IEditation
    {
        private IPosition _from, _to;

        public RemovingEditation(string menuEntry, IPosition from, IPosition to)
        {
            this._from = from;
            this._to = to;
            this.MenuEntry = menuEntry;
            this.IsActive = true;
        }
        public bool IsActive { get; set; }

        public string MenuEntry { get; private set; }

        public IEditTransformation MakeTransformation(IEditTransformation origTransf)
        {
            // Both positions are mapped through the earlier transformation first, so the removal
            // still hits the right span after prior edits shifted the text.
            return StandardTransformations.Remove(origTransf.Map(_from), origTransf.Map(_to),origTransf);

        }
    }
}
