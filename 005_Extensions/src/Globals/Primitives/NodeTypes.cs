namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// A enumeration of different node types
    /// </summary>
    enum NodeTypes : int
    {
        /// <summary>
        /// Numbering starts at zero and follows declaration order, so members must not be
        /// reordered.
        /// </summary>
        bracket = 0,
        hierarchy,
        call,
        declaration,
        block,
        binaryOperator,
        prefixOperator,
        postOperator,
        empty,
        keyword,
        conversion
    }
}
