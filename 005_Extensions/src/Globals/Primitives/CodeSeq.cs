using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    class CodeSeq : ISeqAST
    {
        public INodeAST[] Lines { get; private set; }
        public CodeSeq(IEnumerable<CodeNode> lines)
        {
            // Lines are copied once; later changes to the source sequence are not seen.
            Lines = lines.ToArray();
        }
        public IToken EndingToken
        {
            get {
                // An empty sequence has no tokens, so both token getters throw.
                if (Lines.Length == 0)
                    throw new NotSupportedException("Cannot get ending token of empty sequence");
                return Lines[Lines.Length-1].EndingToken;
            }
        }

        public IToken StartingToken
        {
            get
            {
                if (Lines.Length == 0)
                    throw new NotSupportedException("Cannot get ending token of empty sequence");
                return Lines[0].StartingToken;
            }
        }
    }
}
