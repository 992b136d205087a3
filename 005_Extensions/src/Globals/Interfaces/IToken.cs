using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for lexical token
    /// </summary>
    interface IToken
    {
        /// <summary>
        /// Gets a string value of the token
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Gets a position where the token is placed
        /// </summary>
        IPosition Position { get; }

        /// <summary>
        /// Gets the previous token
        /// </summary>
        IToken Previous { get; }

        /// <summary>
        /// Gets the next token
        /// </summary>
        IToken Next { get; }
    }
}
