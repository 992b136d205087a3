/*
 * Represents a parsed for loop as a code node. It keeps the init statement, loop condition,
 * increment statement and loop body. Its start and end positions and removal provider are copied
 * from the given BlockInfo, and it keeps no declared variables or command text.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
   class ForBlock : IForBlock
    {
       public ForBlock(BlockInfo info,ICodeStatement init, ICodeValueProvider condition,
           ICodeStatement increment, ICodeInstruction instruction)
       {
           Init = init;
           Condition = condition;
           Increment = increment; 
           // The body is held only through its first instruction.
           FirstInstruction = instruction;
           var node = info.BlockNode;
           End = info.End;
           Start = info.Start;
           // Removal is delegated to the block node's own Remove provider.
           Remove = node.Remove;
           BlockInfo = info;
       }

        public ICodeStatement Init { get; private set; }
        public ICodeValueProvider Condition { get; private set; }
        public ICodeStatement Increment { get; private set; }
        public ICodeInstruction FirstInstruction { get; private set; }
        #region ICodeNode Members

        public NodeKind Kind
        {
            get { return NodeKind.forBlock; }
        }

        public RemoveProvider Remove { get; private set; }

        public IPosition End { get; private set; }

        public IPosition Start { get; private set; }

        public BlockInfo BlockInfo { get; private set; }

        #endregion
    }
}
