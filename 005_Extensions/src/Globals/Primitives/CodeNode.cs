using System.Collections.Generic;
using System.Text;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Node of the syntax tree that the C# syntax parser builds. Its tokens stay linked to the
    /// whole token list of the source, so a node's start and end give source positions.
    /// The first node of a member chain (a.b.c()) stands for the whole expression, so its tokens
    /// run to the end of the chain; the other nodes of the chain span their own name, arguments
    /// and indexer. A statement ends with its ';'; a block statement (braces, if, while, for, do,
    /// switch) ends before its closing '}' or ';', so that its block ends after that token.
    /// </summary>
    class CodeNode : INodeAST
    {
        /// <summary>
        /// Gives the earlier of two tokens.
        /// </summary>
        internal static readonly TokenComparer Earlier = (t1, t2) => t2.Position.Offset < t1.Position.Offset ? t2 : t1;

        /// <summary>
        /// Gives the later of two tokens.
        /// </summary>
        internal static readonly TokenComparer Later = (t1, t2) => t2.Position.Offset > t1.Position.Offset ? t2 : t1;

        private static readonly INodeAST[] _noArguments = new INodeAST[0];
        private List<INodeAST> _arguments;

        /// <summary>
        /// Creates a node that spans its source token only.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <param name="value">Value of the node: a name, an operator, a literal or a block command.</param>
        /// <param name="sourceToken">Token the node comes from; errors of the node point at it.</param>
        public CodeNode(NodeTypes nodeType, string value, IToken sourceToken)
        {
            NodeType = nodeType;
            Value = value;
            SourceToken = sourceToken;
            StartingToken = EndingToken = sourceToken;
        }

        public NodeTypes NodeType { get; internal set; }

        public string Value { get; internal set; }

        /// <summary>
        /// Gets the token the node comes from.
        /// </summary>
        public IToken SourceToken { get; private set; }

        public INodeAST Parent { get; private set; }

        /// <summary>
        /// Never null; a node without arguments has an empty array.
        /// </summary>
        public INodeAST[] Arguments
        {
            get { return _arguments == null ? _noArguments : _arguments.ToArray(); }
        }

        public INodeAST Child { get; private set; }

        /// <summary>
        /// Lines of a block, or the items of an initializer; null for other nodes.
        /// </summary>
        public ISeqAST Subsequence { get; private set; }

        public IIndexer Indexer { get; private set; }

        public IToken StartingToken { get; internal set; }

        public IToken EndingToken { get; internal set; }

        public RemoveProvider Remove { get; set; }

        /// <summary>
        /// Appends an argument and widens the node over it.
        /// </summary>
        internal void AddArgument(CodeNode argument)
        {
            if (_arguments == null)
                _arguments = new List<INodeAST>();
            _arguments.Add(argument);
            argument.Parent = this;
            Cover(argument);
        }

        internal void SetChild(CodeNode child)
        {
            Child = child;
            child.Parent = this;
        }

        internal void SetSubsequence(IEnumerable<CodeNode> lines)
        {
            Subsequence = new CodeSeq(lines);
            foreach (CodeNode line in Subsequence.Lines)
                line.Parent = this;
        }

        internal void SetIndexer(IEnumerable<CodeNode> arguments)
        {
            Indexer = new Indexer(arguments);
            foreach (CodeNode argument in Indexer.Arguments)
                argument.Parent = this;
        }

        /// <summary>
        /// Widens the node so that it spans the given node too.
        /// </summary>
        internal void Cover(INodeAST node)
        {
            Cover(node.StartingToken);
            Cover(node.EndingToken);
        }

        /// <summary>
        /// Widens the node so that it spans the given token too.
        /// </summary>
        internal void Cover(IToken token)
        {
            StartingToken = Earlier(StartingToken, token);
            EndingToken = Later(EndingToken, token);
        }

        /// <summary>
        /// The source text of the node, its tokens separated by single spaces.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            for (IToken token = StartingToken; token != null; token = token.Next)
            {
                if (text.Length > 0)
                    text.Append(' ');
                text.Append(token.Value);
                if (token == EndingToken)
                    break;
            }
            return text.ToString();
        }
    }
}
