using Extensions.Globals.Primitives;

namespace Extensions.LanguageDefinitions
{
    /// <summary>
    /// A delegate for getting next CodeNode
    /// </summary>
    /// <returns>the next CodeNode</returns>
    delegate CodeNode GetNextTree();
}
