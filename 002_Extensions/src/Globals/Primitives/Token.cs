/*
 * One token of parsed source: its text, its position, and links to the tokens before and after it.
 */
using EnvDTE;
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    internal class Token : IToken
    {
        public Token(CodeElement element, string value, int position, 
            Token previousToken, ILanguageDefinition language)
        {
            Value = value;
            Previous = previousToken;
            Position = new Position(element, position, language);
            // Building tokens in order with the previous token passed each time links them both
            // ways; a token's Next stays null until a later token is built from it.
            if (previousToken != null)
                previousToken.Next = this;
        }

        public IToken Previous { get; private set; }
        public IToken Next { get; private set; }
        public string Value { get; private set; }
        public IPosition Position { get; private set; }
    }
}
