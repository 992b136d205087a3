namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for relation operation
    /// </summary>
    /// <param name="op1">the first operand</param>
    /// <param name="op2">the second operand</param>
    /// <returns>result of the operation</returns>
    delegate bool Relation(object op1, object op2);
}
