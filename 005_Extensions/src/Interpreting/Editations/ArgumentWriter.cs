using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Interpreting.Editations
{
    /// <summary>
    /// Either replaces an existing argument span or inserts a new argument next to the list.
    /// </summary>
    class ArgumentWriter : IWriter
    {
        ArgumentKind _argKind;
        IPosition    _from;
        IPosition    _to;

        public ILanguageDefinition Language { get { return _from.Language; } }

        public ArgumentWriter(IPosition from, IPosition to)
        {
            _from = from;
            _to = to;
        }

        /// <summary>
        /// Leaves _to null, which selects insert mode in Write.
        /// </summary>
        public ArgumentWriter(IPosition nextArgPos, ArgumentKind argKind)
        {
            _from = nextArgPos;
            _argKind = argKind;
        }

        public IEditTransformation Write(object data, IEditTransformation origTransform)
        {
            // In insert mode the language adds the separating comma on the side given by the
            // argument kind.
            if (_to == null)
            {
                data = _from.Language.AddArgument(data, _argKind);
            }
            else
            {
                // Positions are mapped through the earlier transformation so that shifts from
                // previous edits apply, and the old span is removed before writing at _from.
                origTransform = StandardTransformations.Remove(origTransform.Map(_from), origTransform.Map(_to), origTransform);
            }

            return StandardTransformations.Write(_from, origTransform, data);
        }
    }
}
