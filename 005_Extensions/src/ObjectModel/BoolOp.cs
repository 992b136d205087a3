namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for operation on bool
    /// </summary>
    /// <param name="op1">the first operand</param>
    /// <param name="op2">the second operand</param>
    /// <returns>the result of operation</returns>
    delegate object BoolOp(bool op1, bool op2);
}
