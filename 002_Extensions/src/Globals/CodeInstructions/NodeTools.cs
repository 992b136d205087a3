/*
 * Extension helpers that turn an AST node's first and last tokens into editor positions. The spans
 * they produce extend to the neighbouring tokens, so the range from NodeStart to NodeEnding also
 * covers the whitespace around the node.
 */
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
    static class NodeTools
    {
        public static IPosition NodeEnding(this INodeAST node){
            // When a token follows, the end is that token's start, which includes any trailing
            // whitespace.
            var ritok = node.EndingToken.Next;
            
            if (ritok == null)
            {
                // For the final token in the source, the end is its own position shifted by the
                // length of its text.
                var end = node.EndingToken.Position;
                return end.Shift(node.EndingToken.Value.Length);
            }

            return ritok.Position;            
        }

        public static IPosition NodeStart(this INodeAST node)
        {
            
            // Returns the position right after the preceding token, which includes any whitespace
            // before the node; for the first token, its own start.
            var ritok = node.StartingToken.Previous;         
            
            if (ritok == null)
                return node.StartingToken.Position;

            return ritok.Position.Shift(ritok.Value.Length);
        }

        /// <summary>
        /// Returns the start of the second token after the node when both following tokens exist.
        /// Otherwise it returns the start of the single following token, or, when nothing follows,
        /// the start of the node's own last token.
        /// </summary>
        internal static IPosition NodeBlockEnding(this INodeAST node)
        {
            var ritok = node.EndingToken.Next;

            if (ritok != null && ritok.Next != null)
                ritok = ritok.Next;

            if (ritok == null)
                ritok = node.EndingToken;

            return ritok.Position;
        }
    }
}
