/*
 * Holds the state of one code block while it is interpreted: its local variables, the instruction
 * to go to after it, and the loop instruction if it is a loop.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;

namespace Extensions.Interpreting
{
    internal class BlockContext
    {
        public BlockContext(IExecInfo info, ICodeInstruction afterBlock, 
            ConditionalInstruction loop)
        {
            LoopInstruction = loop;
            LocalVariables = new Variables(info);
            AfterBlockInstruction = afterBlock;
            // Fixed at construction; assigning LoopInstruction later does not change it.
            IsLoop = loop != null;
        }

        public bool IsLoop { get; private set; }
        public Variables LocalVariables { get; private set; }
        public ConditionalInstruction LoopInstruction { get; set; }
        public ICodeInstruction AfterBlockInstruction { get; set; }
        public IEnumerable<IVariableInfo> UsedVariables { get; private set; }
    }
}
