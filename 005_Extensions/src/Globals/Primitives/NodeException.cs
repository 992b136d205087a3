using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Exception thrown from code node.
    /// </summary>
    internal class NodeException : ParsingException
    {
        /// <summary>
        /// Appends the node text to the message; the node must be a CodeNode, otherwise the cast
        /// gives null and reading its token throws.
        /// </summary>
        public NodeException(string msg, INodeAST node)
            : base(msg + " near node: '" + node + "'", null)
        {
            var codeNode = node as CodeNode;
            ErrorPosition = codeNode.SourceToken.Position;
        }

    }
}
