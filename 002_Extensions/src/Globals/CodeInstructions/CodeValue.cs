/*
 * Wraps a concrete interpreter instance as a value node located at its source node; the node's
 * type is read from that instance on each access.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using System;

namespace Extensions.Globals.CodeInstructions
{
    class CodeValue : ICodeValue
    {
        public CodeValue(IInstance instance, INodeAST sourceNode)
        {
            // Null is rejected here because ReturnedType dereferences Instance without checking
            // it.
            if (instance == null)
                throw new ArgumentNullException("instance");

            Instance = instance;

            End = NodeTools.NodeEnding(sourceNode);
            Start = NodeTools.NodeStart(sourceNode);
            Remove = sourceNode.Remove;
        }

        public IInstance Instance
        { get; private set; }

        public bool IsStatic { get { return false; } }

        public IType ReturnedType { get { return Instance.Type; } }

        public NodeKind Kind { get { return NodeKind.value; } }

        public IPosition End
        { get; private set; }

        public IPosition Start
        { get; private set; }

        public RemoveProvider Remove
        { get; private set; }
    }
}
