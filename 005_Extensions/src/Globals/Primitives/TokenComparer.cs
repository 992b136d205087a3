using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// A delegate for comparing tokens
    /// </summary>
    /// <param name="token1">the first token</param>
    /// <param name="token2">the second token</param>
    /// <returns>the resulting token of the comparison</returns>
    delegate IToken TokenComparer(IToken token1, IToken token2);
}
