using System;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Error found while interpreting code.
    /// </summary>
    public class InterpretingException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        /// <param name="errorPosition">Where the error is in the code, or null.</param>
        public InterpretingException(string message, IPosition errorPosition = null)
            : base(message)
        {
            ErrorPosition = errorPosition;
        }

        /// <summary>
        /// Where the error is in the code, or null.
        /// </summary>
        public IPosition ErrorPosition { get; protected set; }
    }

    /// <summary>
    /// Error found while parsing code.
    /// </summary>
    public class ParsingException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        /// <param name="errorPosition">Where the error is in the code, or null.</param>
        public ParsingException(string message, IPosition errorPosition = null)
            : base(message)
        {
            ErrorPosition = errorPosition;
        }

        /// <summary>
        /// Where the error is in the code, or null.
        /// </summary>
        public IPosition ErrorPosition { get; protected set; }
    }
}
