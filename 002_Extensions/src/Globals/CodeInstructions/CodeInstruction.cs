/*
 * Holds a single statement as one link in an instruction chain; Next is settable so the chain can
 * be linked after construction.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.CodeInstructions
{
    class CodeInstruction : ICodeInstruction
    {
        public CodeInstruction(ICodeStatement statement)
        {
            Statement = statement;
        }

        public ICodeInstruction Next { get; set; }

        public ICodeStatement Statement
        { get; private set; }
    }
}
