using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code keyword
    /// </summary>
    interface ICodeKeyword : ICodeStatement, ICodeNode
    {
        /// <summary>
        /// Gets the string value of the keyword
        /// </summary>
        string Keyword { get; }
    }
}
