/*
 * Represents a parsed switch statement as a code node. It holds the switched value, the case
 * blocks, an optional default block and the method used to match cases. Positions come from the
 * BlockInfo, but the removal provider comes from the separately passed node.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
    class SwitchBlock : ISwitchBlock
    {
        public SwitchBlock(BlockInfo info,ICodeValueProvider switchedValue, IEnumerable<CaseBlock> blocks, CaseBlock defaultBlock,
            IMethodInfo switchPredicate, INodeAST node)
        {
          SwitchedValue = switchedValue;
          // The case sequence is enumerated once into an array, so deferred or later-changing
          // sources are read only at construction.
          CaseBlocks = blocks.ToArray();
          DefaultBlock = defaultBlock;
          SwitchPredicate = switchPredicate;
          End = info.End;
          Start = info.Start;
          // Remove comes from the node argument, which need not be info.BlockNode.
          Remove = node.Remove;
          BlockInfo = info;
        }
        public IMethodInfo SwitchPredicate { get; private set; }

        public ICodeValueProvider SwitchedValue { get; private set; }

        public CaseBlock[] CaseBlocks { get; private set; }

        public CaseBlock DefaultBlock { get; private set; }

        #region ICodeNode Members

        public NodeKind Kind
        {
            get { return NodeKind.switchBlock; }
        }

        public RemoveProvider Remove { get; private set; }

        public IPosition End { get; private set; }

        public IPosition Start { get; private set; }

        public BlockInfo BlockInfo { get; private set; }

        #endregion
    }
}
