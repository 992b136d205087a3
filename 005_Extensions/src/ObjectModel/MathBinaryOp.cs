namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for math binary operation
    /// </summary>
    /// <param name="op1">the first operand</param>
    /// <param name="op2">the second operand</param>
    /// <returns>an output value of operation</returns>
    delegate object MathBinaryOp(object op1, object op2);
}
