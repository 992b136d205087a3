namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for lexer
    /// </summary>
    interface ILexer
    {
        /// <summary>
        /// Gets an indication if lexer ended processing
        /// </summary>
        bool End { get; }

        /// <summary>
        /// Gets the currently processed token
        /// </summary>
        IToken Current { get;  }

        /// <summary>
        /// Moves to a new token
        /// </summary>
        /// <returns>the processed token</returns>
        IToken Move();
    }
}
