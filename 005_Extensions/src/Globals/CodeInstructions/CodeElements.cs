using System;
using System.ComponentModel.Composition;
using Extensions.Globals.Primitives;
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;
using Mono.Cecil;

namespace Extensions.Globals.CodeInstructions
{
    static class NodeTools
    {

        /// <summary>
        /// End of the node is where the next token begins; for the last token it is the token's own
        /// end, e.g. "foo" at 10 gives 13.
        /// </summary>
        public static IPosition NodeEnding(INodeAST node)
        {
            var next = node.EndingToken.Next;
            if (next == null)
            {
                var pos = node.EndingToken.Position;
                return pos.Shift(node.EndingToken.Value.Length);
            }
            else return next.Position;
        }
        /// <summary>
        /// Start is just after the previous token, e.g. "=" at 5 gives 6, so whitespace before the
        /// node is included.
        /// </summary>
        public static IPosition NodeStart(INodeAST node)
        {
            var previous = node.StartingToken.Previous;
            if (previous == null)
            {
                var pos = node.StartingToken.Position;
                return pos.Shift(node.StartingToken.Value.Length);
            }
            else return previous.Position.Shift(previous.Value.Length);
        }
        /// <summary>
        /// Looks two tokens past the node's end when they exist, and falls back to the node's own
        /// ending token when there are none.
        /// </summary>
        internal static IPosition NodeBlockEnding(INodeAST node)
        {
            var next = node.EndingToken.Next;
            if (next != null)
                if (next.Next != null)
                    next = next.Next;
            if (next == null)
                next = node.EndingToken;
            return next.Position;
        }
    }

    /// <summary>
    /// Always reports a static class reference; the type is required and the span comes from the
    /// node.
    /// </summary>
    class CodeValueProvider : ICodeValueProvider
    {
        public bool IsStatic { get; private set; }
        public IType ReturnedType { get; private set; }
        public NodeKind Kind { get { return NodeKind.staticClass; } }
        public IPosition End { get; private set; }
        public IPosition Start { get; private set; }
        public RemoveProvider Remove { get; private set; }

        public CodeValueProvider(IType type,INodeAST node)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            ReturnedType = type;
            IsStatic = true;
            End = NodeTools.NodeEnding(node);
            Start = NodeTools.NodeStart(node);
            Remove = node.Remove;
        }

    }
    class CodeConstructorCall : ICodeConstructorCall
    {
        public ICodeValueProvider[] Arguments { get; private set; }
        public IType ConstructedType { get; private set; }
        public IMethodInfo MethodInfo { get; private set; }

        public bool IsStatic { get { return false; } }
        public IType ReturnedType { get { return ConstructedType; } }
        public NodeKind Kind { get { return NodeKind.cCall; } }
        public IPosition End { get; private set; }
        public IPosition Start { get; private set; }
        public RemoveProvider Remove { get; private set; }
        public IPosition NextArgument { get; private set; }
        

        /// <summary>
        /// A null argument list is stored as empty. NextArgument is where a further argument goes:
        /// after the last argument, or at the node's ending token when there are none.
        /// </summary>
        public CodeConstructorCall(IType constructorType,IMethodInfo info, ICodeValueProvider[] arguments, INodeAST node)
        {
            ConstructedType = constructorType;
            MethodInfo = info;
            Arguments = arguments == null ? new ICodeValueProvider[0] : arguments;
            if (Arguments.Length == 0)
                this.NextArgument = node.EndingToken.Position;
            else
                this.NextArgument = Arguments[Arguments.Length - 1].End;
            End = NodeTools.NodeEnding(node);
            Start = NodeTools.NodeStart(node);
            Remove = node.Remove;
        }
    }
    class CodeCall : ICodeCall
    {
        public ICodeValueProvider CalledObject { get; private set; }
        public ICodeValueProvider[] Arguments { get; private set; }
        public IMethodInfo MethodInfo { get; private set; }
        public IType ReturnedType { get; private set; }

       


        /// <summary>
        /// The return type has to resolve in the context or a NodeException names the node. Start
        /// and End are taken from the called object, not from the node, and have to be set.
        /// </summary>
        internal static CodeCall GetCall(ICodeValueProvider obj, IMethodInfo methodInfo, IContext _context, INodeAST node, ICodeValueProvider[] arguments = null)
        {

            var type = _context.FindType(methodInfo.ReturnType);
            if (type == null)
                throw new NodeException("cannot resolve type " + methodInfo.ReturnType, node);
            var result = new CodeCall();
            result.Arguments = arguments == null ? new ICodeValueProvider[0] : arguments;
            if (result.Arguments.Length == 0)
                result.NextArgument = node.EndingToken.Position;
            else
                result.NextArgument = arguments[arguments.Length - 1].End;
            result.CalledObject = obj;
            result.MethodInfo = methodInfo;
            // A call counts as static exactly when its target does.
            result.IsStatic = obj.IsStatic;
            result.ReturnedType = type;
            result.End = obj.End;
            result.Start = obj.Start;
            if (result.End == null || result.Start == null)
                throw new NullReferenceException("called object position");
            result.Remove = node.Remove;
            return result;
        }


        public bool IsStatic { get; private set; }



        public NodeKind Kind { get { return NodeKind.fCall; } }

        public MEFEditor.ExtensionPoints.IPosition End { get; private set; }

        public MEFEditor.ExtensionPoints.IPosition Start { get; private set; }

        public RemoveProvider Remove { get; private set; } 

        public MEFEditor.ExtensionPoints.IPosition NextArgument  { get; private set; }
    }

}
