/*
 * Handles an instance accepted as a new argument of a call line. It looks up a variable in scope
 * for the instance, maps the saved argument position through the resulting transformation, and
 * writes the argument text that the line's language builds from that variable name and argument
 * kind. It returns null when no in-scope line is found.
 */
using MEFEditor.CodeDom;
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
    class ArgumentAccepter: IInstanceAccepter
    {
        IInterpretedLine _callLine;
        IPosition _nArgPos;
        ArgumentKind _kind;

        public ArgumentAccepter(IInterpretedLine callLine, IPosition nArgPos, ArgumentKind kind)
        { 
            _callLine = callLine;
            _nArgPos = nArgPos;
            _kind = kind;
        }

        public IEditTransformation Accept(IInstance accepted, IEditTransformation origTransf)
        {
            LineInScopeResult result = StandardEditations.GetLineInScope(accepted, _callLine, origTransf);
            
            if (result == null)
                return null;

            IEditTransformation validTransf = result.Transformation;
            // The argument position was saved against the earlier source, so it is mapped through
            // validTransf before anything is written there.
            IPosition position = validTransf.Map(_nArgPos);

            var idCreated = position.Language.AddArgument(result.Scope.VariableName, _kind);
            IEditTransformation created = StandardTransformations.Write(position, validTransf, idCreated);

            return created;
        }
    }
}
