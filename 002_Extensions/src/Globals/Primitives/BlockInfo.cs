/*
 * Tracks one code block: its node, its positions, the variables declared in it keyed by name, and
 * the variables used in it. Both array properties return fresh copies on each read.
 */
using Extensions.Globals.CodeInstructions;
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.Linq;

namespace Extensions.Globals.Primitives
{
    class BlockInfo
    {
        private Dictionary<string, VariableInfo> _variables = new Dictionary<string, VariableInfo>();
        /// <summary>
        /// A set, so repeated uses of one variable are recorded once.
        /// </summary>
        private HashSet<IVariableInfo> _usedVariables = new HashSet<IVariableInfo>();

        public BlockInfo(INodeAST blockNode)
        {
            BlockNode = blockNode;
            End = blockNode.NodeBlockEnding();
            Start = blockNode.NodeStart();
        }

        public INodeAST BlockNode { get; private set; }
        public IVariableInfo[] DeclaredVariables
        {
            get { return _variables.Values.ToArray(); }
        }
        public IVariableInfo[] UsedVariables
        {
            get { return _usedVariables.ToArray(); }
        }
        public IPosition Start { get; private set; }
        public IPosition End { get; private set; }

        internal void AddUsedVariable(IVariableInfo info)
        {
            _usedVariables.Add(info);
        }
        /// <summary>
        /// Names are unique per block. A second declaration with the same name throws NodeException
        /// for that declaration's node and leaves the first one stored.
        /// </summary>
        internal void Declare(CodeDeclaration declaration)
        {
            IVariableInfo variable = declaration.VariableInfo;

            if (_variables.ContainsKey(variable.Name))
                throw new NodeException("Duplicate declaration", declaration.Node);

            _variables[variable.Name] = declaration.InternalVariableInfo;
        }
        /// <summary>
        /// Returns null when the name is not declared in this block; no other block is searched.
        /// </summary>
        internal VariableInfo GetVarInfo(string varName)
        {
            VariableInfo info;
            _variables.TryGetValue(varName, out info);

            return info;
        }
    }
}
