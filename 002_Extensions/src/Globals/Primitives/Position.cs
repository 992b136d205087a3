/*
 * Marks a place in source code as an offset into a code element, together with the language that
 * can read text there.
 */
using EnvDTE;
using MEFEditor.ExtensionPoints;
using System;
using System.Text.RegularExpressions;

namespace Extensions.Globals.Primitives
{
    internal class Position : IPosition
    {
        public Position(CodeElement element, Match match, ILanguageDefinition language)
        {
            Source = element;
            // The offset is where the regular expression match begins.
            Offset = match.Index;
            Language = language;
        }


        internal Position(CodeElement source, int offset, ILanguageDefinition language)
        {
            Offset = offset;
            Source = source;
            Language = language;
        }

        public int Offset { get; private set; }
        public object Source { get; private set; }
        public ILanguageDefinition Language { get; private set; }

        public IPosition Shift(int offset)
        {
            // Produces a new position; this one is left unchanged.
            return new Position(Source as CodeElement, Offset + offset, Language);
        }

        public override string ToString()
        {
            // Starts reading 3 before the offset so the text shows some context; for offset 10
            // reading starts at 7. If the shift would land at or before 0, reading starts at this
            // position instead.
            IPosition temp = Shift(-3);
            if (temp.Offset <= 0)
                temp = this;
            object reader = Language.Read(temp, 6);
            return reader.ToString();
        }
    }
}
