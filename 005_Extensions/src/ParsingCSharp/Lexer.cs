using System;
using EnvDTE;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Splits C# source text into linked tokens. Whitespace, comments and preprocessor lines are
    /// skipped; every token keeps its exact source text and its offset from the start of the code
    /// element. The list starts and ends with an empty token (at the start and at the end of the
    /// text), so that every real token has a neighbour to measure its surroundings from.
    /// </summary>
    class Lexer : ILexer
    {
        /// <summary>
        /// Operators and punctuators, longer ones first. '&gt;&gt;' is read as two tokens, so
        /// that nested generic arguments close one by one; the parser joins them for shifts.
        /// </summary>
        private static readonly string[] _operators =
        {
            "??=", "<<=",
            "=>", "==", "!=", "<=", ">=", "&&", "||", "++", "--", "+=", "-=", "*=", "/=", "%=",
            "&=", "|=", "^=", "<<", "??", "::", "->",
            "{", "}", "(", ")", "[", "]", ";", ",", ".", ":", "?", "+", "-", "*", "/", "%",
            "&", "|", "^", "!", "~", "=", "<", ">"
        };

        private readonly string _text;
        private readonly CodeElement _element;
        private readonly ILanguageDefinition _language;
        private Token _last;

        /// <summary>
        /// Reads all tokens of the text.
        /// </summary>
        /// <param name="text">The source text; the offsets count from its first character.</param>
        /// <param name="element">The code element the positions are relative to, or null.</param>
        /// <param name="language">The language the positions read and write through.</param>
        public Lexer(string text, CodeElement element, ILanguageDefinition language)
        {
            _text = text;
            _element = element;
            _language = language;

            First = _last = new Token(element, "", 0, null, language);
            int i = 0;
            while (skipBlank(ref i))
            {
                int length = readToken(i);
                _last = new Token(element, text.Substring(i, length), i, _last, language);
                i += length;
            }
            _last = new Token(element, "", text.Length, _last, language);
            Current = First.Next;
        }

        /// <summary>
        /// The empty token before the text.
        /// </summary>
        public IToken First { get; private set; }

        /// <summary>
        /// True once every real token has been read; Current is then the empty end token.
        /// </summary>
        public bool End
        {
            get { return Current == _last; }
        }

        public IToken Current { get; private set; }

        /// <summary>
        /// Gives the current token and moves to the next one; the end token is never passed.
        /// </summary>
        public IToken Move()
        {
            IToken processed = Current;
            if (!End)
                Current = Current.Next;
            return processed;
        }

        /// <summary>
        /// Goes back (or forth) to the given token, so that a tried reading can be undone.
        /// </summary>
        internal void Reset(IToken token)
        {
            Current = token;
        }

        /// <summary>
        /// Skips whitespace, comments and preprocessor lines; false at the end of the text.
        /// </summary>
        private bool skipBlank(ref int i)
        {
            while (i < _text.Length)
            {
                char c = _text[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '#' && atLineStart(i))
                    i = lineEnd(i);
                else if (startsWith(i, "//"))
                    i = lineEnd(i);
                else if (startsWith(i, "/*"))
                {
                    int end = _text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw error("Unterminated comment", i);
                    i = end + 2;
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Length of the token that starts at i.
        /// </summary>
        private int readToken(int i)
        {
            char c = _text[i];
            if (c == '"')
                return readQuoted(i, i + 1, '"');
            if (c == '\'')
                return readQuoted(i, i + 1, '\'');
            if (c == '@' && startsWith(i + 1, "\""))
                return readVerbatim(i);
            if (c == '$')
                throw error("Interpolated strings are not supported", i);
            if (char.IsDigit(c) || (c == '.' && i + 1 < _text.Length && char.IsDigit(_text[i + 1])))
                return readNumber(i);
            if (isIdentifierStart(c) || (c == '@' && i + 1 < _text.Length && isIdentifierStart(_text[i + 1])))
            {
                int end = i + 1;
                while (end < _text.Length && isIdentifierPart(_text[end]))
                    end++;
                return end - i;
            }
            foreach (string op in _operators)
            {
                if (startsWith(i, op))
                    return op.Length;
            }
            throw error("Unexpected character '" + c + "'", i);
        }

        /// <summary>
        /// A string or char literal with backslash escapes, on one line.
        /// </summary>
        private int readQuoted(int start, int i, char quote)
        {
            while (i < _text.Length && _text[i] != '\n')
            {
                if (_text[i] == '\\')
                    i += 2;
                else if (_text[i] == quote)
                    return i + 1 - start;
                else
                    i++;
            }
            throw error("Unterminated literal", start);
        }

        /// <summary>
        /// A verbatim string, where "" stands for a quote.
        /// </summary>
        private int readVerbatim(int start)
        {
            int i = start + 2;
            while (i < _text.Length)
            {
                if (_text[i] == '"')
                {
                    if (startsWith(i + 1, "\""))
                        i += 2;
                    else
                        return i + 1 - start;
                }
                else
                    i++;
            }
            throw error("Unterminated literal", start);
        }

        /// <summary>
        /// A number: hexadecimal, binary or decimal with fraction and exponent, and its suffix.
        /// A dot belongs to the number only when a digit follows, so 1.ToString() keeps its dot.
        /// </summary>
        private int readNumber(int start)
        {
            int i = start;
            if (startsWith(i, "0x") || startsWith(i, "0X") || startsWith(i, "0b") || startsWith(i, "0B"))
            {
                i += 2;
                while (i < _text.Length && (Uri.IsHexDigit(_text[i]) || _text[i] == '_'))
                    i++;
            }
            else
            {
                i = digits(i);
                if (i + 1 < _text.Length && _text[i] == '.' && char.IsDigit(_text[i + 1]))
                    i = digits(i + 1);
                if (i < _text.Length && (_text[i] == 'e' || _text[i] == 'E'))
                {
                    int exponent = i + 1;
                    if (exponent < _text.Length && (_text[exponent] == '+' || _text[exponent] == '-'))
                        exponent++;
                    if (exponent < _text.Length && char.IsDigit(_text[exponent]))
                        i = digits(exponent);
                }
            }
            while (i < _text.Length && "uUlLfFdDmM".IndexOf(_text[i]) >= 0)
                i++;
            if (i < _text.Length && isIdentifierPart(_text[i]))
                throw error("Invalid number", start);
            return i - start;
        }

        private int digits(int i)
        {
            while (i < _text.Length && (char.IsDigit(_text[i]) || _text[i] == '_'))
                i++;
            return i;
        }

        private bool atLineStart(int i)
        {
            while (i > 0 && (_text[i - 1] == ' ' || _text[i - 1] == '\t'))
                i--;
            return i == 0 || _text[i - 1] == '\n' || _text[i - 1] == '\r';
        }

        private int lineEnd(int i)
        {
            int end = _text.IndexOf('\n', i);
            return end < 0 ? _text.Length : end + 1;
        }

        private bool startsWith(int i, string value)
        {
            return string.CompareOrdinal(_text, i, value, 0, value.Length) == 0;
        }

        private static bool isIdentifierStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private static bool isIdentifierPart(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private ParsingException error(string message, int i)
        {
            return new ParsingException(message, new Position(_element, i, _language));
        }
    }
}
