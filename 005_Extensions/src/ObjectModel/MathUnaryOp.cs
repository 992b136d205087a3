namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for math unary operation
    /// </summary>
    /// <param name="op">the operand</param>
    /// <returns>an output value of operation</returns>
    delegate object MathUnaryOp(object op);
}
