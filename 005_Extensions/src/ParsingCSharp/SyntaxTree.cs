using EnvDTE;
using Extensions.Globals.Interfaces;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// The syntax tree of a method body or of an inline expression, with the code element whose
    /// source it was read from (null for text given as a string).
    /// </summary>
    class SyntaxTree : ISynaxTree
    {
        public SyntaxTree(CodeElement sourceElement, INodeAST node)
        {
            SourceElement = sourceElement;
            Node = node;
        }

        public CodeElement SourceElement { get; private set; }

        public INodeAST Node { get; private set; }
    }
}
