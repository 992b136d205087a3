/*
 * Wraps a parsed argument node as a code-model argument: ArgInfo carries the argument's type,
 * position and name, and CodeArgument copies them and takes its start, end and remove provider
 * from the source node. A CodeArgument is never static, and it accepts exactly the type it
 * returns.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{

    class ArgInfo
    {
        /// <summary>
        /// The fields are public and mutable, but CodeArgument copies them once in its constructor,
        /// so reassigning a field here later does not change an existing CodeArgument.
        /// </summary>
        public ArgInfo(IType type, int argpos, string name)
        {
            Type = type;
            ArgPos = argpos;
            Name = name;
        }
        public IType Type;
        public int ArgPos;
        public string Name;
    }

    class CodeArgument : ICodeArgument
    {
        public CodeArgument(ArgInfo info, INodeAST sourceNode)
        {
            Name = info.Name;
            ArgPos = info.ArgPos;
            ReturnedType = info.Type;

            End = NodeTools.NodeEnding(sourceNode);
            Start = NodeTools.NodeStart(sourceNode);
            Remove = sourceNode.Remove;
        }

        public string Name
        { get; private set; }

        public int ArgPos
        { get; private set; }

        public IType ReturnedType
        { get; private set; }

        public bool IsStatic { get { return false; } }

        public IType AcceptedType { get { return ReturnedType; } }

        public NodeKind Kind { get { return NodeKind.argument; } }

        public IPosition End
        { get; private set; }

        public IPosition Start
        { get; private set; }

        public RemoveProvider Remove
        { get; private set; }
    }
}
