using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Highlighting
{
    /// <summary>
    /// Orders interpreted lines, so that the last modification of an instance can be highlighted.
    /// </summary>
    internal static class LineTools
    {
        /// <summary>
        /// Returns the later of the two lines under the given transformation. A null line counts as
        /// earlier than any other, so the call works on a null receiver too.
        /// </summary>
        public static IInterpretedLine GetMax(this IInterpretedLine line, IInterpretedLine other, IEditTransformation transformation)
        {
            if (line == null)
                return other;
            if (other == null)
                return line;

            return StandardEditations.IsLEQ(line, other, transformation) ? other : line;
        }
    }
}
