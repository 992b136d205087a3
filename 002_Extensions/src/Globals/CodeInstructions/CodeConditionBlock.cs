/*
 * Represents a parsed condition block as a code node. It stores the condition value, a main
 * branch, an else branch and the variables the block declares. Its position, removal provider and
 * command text are all copied at construction from the given BlockInfo and that info's block node.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
    class CodeConditionBlock : ICodeConditionBlock
    {
        public string Command { get; private set; }
        public ICodeValueProvider Condition { get; private set; }
        /// <summary>
        /// Unlike the condition and command, both branches keep public setters, so they can be
        /// replaced after the block is built.
        /// </summary>
        public ICodeInstruction MainBranch { get; set; }
        public ICodeInstruction ElseBranch { get; set; }
        public IVariableInfo[] DeclaredVariables { get; set; }

        public CodeConditionBlock(BlockInfo info, ICodeValueProvider condition,
            ICodeInstruction mainB, ICodeInstruction elseB)
        {
            DeclaredVariables = info.DeclaredVariables;
            Condition = condition;
            MainBranch = mainB;
            ElseBranch = elseB;
            var node = info.BlockNode;
            // The command text is taken from the block node's Value.
            Command = node.Value;
            End = info.End;
            Start = info.Start;
            Remove = node.Remove;
            BlockInfo = info;
        }

        #region ICodeNode Members

        public NodeKind Kind
        {
            get { return NodeKind.condBlock; }
        }

        public RemoveProvider Remove { get; private set; }

        public IPosition End { get; private set; }

        public IPosition Start { get; private set; }

        public BlockInfo BlockInfo { get; private set; }

        #endregion


    }
}
