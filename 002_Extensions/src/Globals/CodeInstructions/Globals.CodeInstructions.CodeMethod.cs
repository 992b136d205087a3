using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
    /// <summary>
    /// Represents a code method with all locals and first object declarations.
    /// </summary>
    class CodeMethod : ICodeMethod
    {
        /// <summary>
        /// Returns the locals of this current method.
        /// </summary>
        public IVariableInfo[] Locals { get; private set; }

        /// <summary>
        /// Returns the first instruction of this method.
        /// </summary>
        public ICodeInstruction FirstInstruction { get; private set; }

        /// <summary>
        /// Instantiates a new code method.
        /// </summary>
        /// <param name="locals">The locals of this method.</param>
        /// <param name="firstInstruction">The first instruction of this element.</param>
        public CodeMethod(IEnumerable<IVariableInfo> locals, ICodeInstruction firstInstruction)
        {
            // The locals are copied into an array, so later changes to the source sequence are not
            // reflected.
            Locals = locals.ToArray();
            FirstInstruction = firstInstruction;
        }
    }
}
