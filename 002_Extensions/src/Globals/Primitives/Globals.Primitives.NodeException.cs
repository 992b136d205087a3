using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// A specific exception indicating a parser error throw by a specific node.
    /// </summary>
    class NodeException : ParsingException
    {
        /// <summary>
        /// Instantiates a new NodeException class.
        /// </summary>
        /// <param name="msg">The message of the exception.</param>
        /// <param name="node">The node raising the exception.</param>
        public NodeException(string msg, INodeAST node) :
            base(msg+" near node: '"+node+"'", null)
        {
            CodeNode impl = node as CodeNode;
            // A node that is not a CodeNode leaves impl null, and the constructor then throws a
            // NullReferenceException.
            ErrorPosition = impl.SourceToken.Position;
        }
    }
}
