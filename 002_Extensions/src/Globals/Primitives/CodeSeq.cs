/*
 * Holds a sequence of parsed nodes as an array and exposes the tokens that bound it: the first
 * line's starting token and the last line's ending token.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    class CodeSeq : ISeqAST
    {
        public INodeAST[] Lines
        { get; private set; }

        public CodeSeq(IEnumerable<CodeNode> lines)
        {
            Lines = lines.ToArray();
        }

        public IToken EndingToken
        {
            get 
            {
                // An empty sequence has no bounding token, so both getters throw; with a single
                // line, start and end both come from that line.
                if (Lines.Length == 0)
                    throw new System.NotSupportedException("Cannot get ending token of empty sequence");
                return Lines[Lines.Length - 1].EndingToken;
            }
        }

        public IToken StartingToken
        {
            get
            {
                if (Lines.Length == 0)
                    throw new System.NotSupportedException("Cannot get ending token of empty sequence");
                return Lines[0].StartingToken;
            }
        }
    }
}
