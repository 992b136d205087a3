/*
 * Keeps a stack of block contexts while code runs and resolves variables through it. Pushing and
 * popping blocks also reports block borders and the end of variable scopes to the analysis, when
 * the run has one. Variables are declared in the innermost block and found by searching from the
 * innermost block outward.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;

namespace Extensions.Interpreting
{
    internal class BlocksManager
    {
        private IExecInfo _execInfo;
        private IAnalyzing _analyzing;
        /// <summary>
        /// Analysis calls are made only when the run supplied an analysis object.
        /// </summary>
        private bool _analyze;

#region Properties

        public bool CanPop
        {
            // True while at least one block is on the stack.
            get { return _blocks.Count > 0; }
        }

        private Variables CurrentVars
        {
            get { return CurrentContext.LocalVariables; }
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

#endregion


        public BlocksManager(IExecInfo info)
        {
            _execInfo = info;
            _analyzing = info.Analyzing;
            _analyze = _analyzing != null;
        }

        internal void Push(BlockInfo info, BlockContext context)
        {
            // Blocks pushed without block info are kept on the stack but not reported to the
            // analysis.
            if (_analyze && info != null)
            { 
                _analyzing.PushBlock(info.Start, info.End);
                foreach (var vi in info.UsedVariables)
                    _analyzing.AddBorder(vi);
            }
            _blocks.Add(context);
        }

        internal void Pop()
        {
            // Index of the innermost block; Pop needs at least one block on the stack.
            var count = _blocks.Count - 1;
            // When the outermost block is popped, its scope ends and its block pop are not
            // reported to the analysis.
            if (_analyze && count != 0)
            {
                BlockContext context = _blocks[count];
                foreach (var vi in context.LocalVariables)
                    _analyzing.EndScope(vi.Name);
                _analyzing.PopBlock();
            }
            _blocks.RemoveAt(count);
        }

        internal ICodeVariable Declare(ICodeDeclaration declaration)
        {
            return CurrentVars.Declare(declaration);
        }

        internal IInstance Assign(ICodeVariable variable, IInstance value)
        { 
            Variable codeVariable = getVariable(variable);
            return codeVariable.Assign(value);
        }

        private Variable getVariable(ICodeVariable variable)
        {
            // Searches from the innermost block outward, so a variable in an inner block hides one
            // with the same name in an outer block.
            for (int i = _blocks.Count - 1; i >= 0; i--)
            {
                Variables variables = _blocks[i].LocalVariables;
                Variable result = variables.Get(variable);
                if (result != null)
                    return result;
            }
            return null;
        }

        internal IInstance Get(ICodeVariable variable)
        {
            Variable codeVariable = getVariable(variable);
            // An unknown variable yields null instead of failing.
            if (codeVariable == null)
                return null; 
            
            return codeVariable.Data;
        }
    }
}
