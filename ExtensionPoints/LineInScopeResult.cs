using MEFEditor.ExtensionPoints;

namespace MEFEditor.CodeDom
{
    /// <summary>
    /// A variable through which an instance can be used at a line, see
    /// <see cref="StandardEditations.GetLineInScope"/>.
    /// </summary>
    public class LineInScopeResult
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        /// <param name="transformation">Transformation after which the variable can be used at the line.</param>
        /// <param name="scope">Scope of the variable.</param>
        public LineInScopeResult(IEditTransformation transformation, IInstanceScope scope)
        {
            Transformation = transformation;
            Scope = scope;
        }

        /// <summary>Transformation after which the variable can be used at the line.</summary>
        public IEditTransformation Transformation { get; private set; }

        /// <summary>Scope of the variable holding the instance.</summary>
        public IInstanceScope Scope { get; private set; }
    }
}
