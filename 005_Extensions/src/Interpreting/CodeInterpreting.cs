using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using System.Collections.Generic;
using Extensions.Globals.Primitives.LockedCollections;

namespace Extensions.Interpreting
{    
    /// <summary>
    /// Scope of one interpreted block: its own variables, plus the loop instruction and the
    /// instruction to continue with after the block ends.
    /// </summary>
    internal class BlockContext
    {
        public BlockContext(IExecInfo info, ICodeInstruction afterBlock, ConditionalInstruction loop)
        {
            LoopInstruction = loop;
            LocalVariables = new Variables(info);
            AfterBlockInstruction = afterBlock;
            // A block counts as a loop only when a loop instruction was supplied.
            IsLoop = loop != null;
        }

        public bool IsLoop { get; private set; }
        public Variables LocalVariables { get; private set; }
        public ConditionalInstruction LoopInstruction { get; set; }
        public ICodeInstruction AfterBlockInstruction { get; set; }
        public IEnumerable<IVariableInfo> UsedVariables { get; private set; }
    }

    /// <summary>
    /// Stack of block contexts; variable lookups search from the innermost block outward.
    /// </summary>
    internal class BlocksManager
    {
        private IExecInfo _execInfo;
        private IAnalyzing _analyzing;
        private bool _analyze;

        public BlocksManager(IExecInfo info)
        {
            _execInfo = info;
            _analyzing = info.Analyzing;
            _analyze = _analyzing != null;
        }

        public bool CanPop
        {
            get
            {
                return _blocks.Count > 0;
            }
        }

        private Variables CurrentVars
        {
            get
            {
                return CurrentContext.LocalVariables;
            }
        }

        public BlockContext CurrentContext
        {
            get
            {
                if (!CanPop)
                    return null;
                return _blocks[_blocks.Count - 1];
            }
        }

        List<BlockContext> _blocks = new List<BlockContext>();

        /// <summary>
        /// When analysis is active, the block's span and its used variables are reported before the
        /// context is pushed; a null info skips reporting but still pushes.
        /// </summary>
        internal void Push(BlockInfo info, BlockContext context)
        {
            if (_analyze)
            {
                if (info != null)
                {
                    _analyzing.PushBlock(info.Start, info.End);
                    foreach (var variable in info.UsedVariables)
                    {
                        _analyzing.AddBorder(variable);
                    }
                }
            }

            _blocks.Add(context);
        }

        /// <summary>
        /// Removes the innermost block; calling this on an empty stack throws, so check CanPop
        /// first.
        /// </summary>
        internal void Pop()
        {
            int index = _blocks.Count - 1;
            // The bottom block (index 0) ends no scopes and pops no analysis block, since only
            // pushes made with analysis active are matched here.
            if (_analyze && index != 0)
            {
                BlockContext block = _blocks[index];
                foreach (var variable in block.LocalVariables)
                {
                    _analyzing.EndScope(variable.Name);
                }
                _analyzing.PopBlock();
            }
            // The context is removed whether or not analysis ran.
            _blocks.RemoveAt(index);
        }

        /// <summary>
        /// New declarations always go into the innermost block.
        /// </summary>
        internal ICodeVariable Declare(ICodeDeclaration declaration)
        {
            return CurrentVars.Declare(declaration);
        }

        internal IInstance Assign(ICodeVariable variable, IInstance value)
        {
            // Throws if the variable is declared in no open block, since a null result is
            // dereferenced.
            Variable current = getVariable(variable);
            return current.Assign(value);
        }

        /// <summary>
        /// Innermost match wins, so an inner declaration shadows an outer one with the same
        /// identity.
        /// </summary>
        private Variable getVariable(ICodeVariable variable)
        {
            for (int i = _blocks.Count - 1; i >= 0; i--)
            {
                Variables blockVariables = _blocks[i].LocalVariables;
                Variable result = blockVariables.Get(variable);

                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Unlike Assign, an unknown variable yields null instead of throwing.
        /// </summary>
        internal IInstance Get(ICodeVariable variable)
        {
            Variable var = getVariable(variable);
            if (var == null)
                return null;
            return var.Data;
        }

    }
}
