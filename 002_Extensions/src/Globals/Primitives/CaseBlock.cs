/*
 * Pairs a case value with the first instruction of the code run for that case.
 */
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    internal class CaseBlock
    { 
        public readonly ICodeValueProvider Value;
        public readonly ICodeInstruction FirstInstruction;
        public CaseBlock(ICodeValueProvider value, ICodeInstruction firstInstruction)
        { 
            Value = value;
            FirstInstruction = firstInstruction;
        }

    }
}
