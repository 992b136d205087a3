/*
 * Maps C# operator tokens to the names of the methods that implement them, using two fixed tables:
 * one for binary tokens and one for unary tokens. Both public lookups go through one shared
 * helper, which returns null for a null or unknown token instead of throwing. Tokens such as "-"
 * and "+" appear in both tables, so the caller chooses the method by the operator's arity.
 */
using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Names of the methods that implement C# operators (the CLI names, e.g. <c>op_Addition</c>).
    /// </summary>
    public static class OperatorTools
    {
        /// <summary>
        /// Binary tokens, including "=", the compound assignments and ",". Keys match exactly, so
        /// "+ =" with a space is not found.
        /// </summary>
        private static readonly Dictionary<string, string> _binary = new Dictionary<string, string>
        {
            { "+", "op_Addition" },
            { "-", "op_Subtraction" },
            { "*", "op_Multiply" },
            { "/", "op_Division" },
            { "%", "op_Modulus" },
            { "&", "op_BitwiseAnd" },
            { "|", "op_BitwiseOr" },
            { "^", "op_ExclusiveOr" },
            { "&&", "op_LogicalAnd" },
            { "||", "op_LogicalOr" },
            { "<<", "op_LeftShift" },
            { ">>", "op_RightShift" },
            { "==", "op_Equality" },
            { "!=", "op_Inequality" },
            { "<", "op_LessThan" },
            { ">", "op_GreaterThan" },
            { "<=", "op_LessThanOrEqual" },
            { ">=", "op_GreaterThanOrEqual" },
            { "=", "op_Assign" },
            { "+=", "op_AdditionAssignment" },
            { "-=", "op_SubtractionAssignment" },
            { "*=", "op_MultiplicationAssignment" },
            { "/=", "op_DivisionAssignment" },
            { "%=", "op_ModulusAssignment" },
            { "&=", "op_BitwiseAndAssignment" },
            { "|=", "op_BitwiseOrAssignment" },
            { "^=", "op_ExclusiveOrAssignment" },
            { "<<=", "op_LeftShiftAssignment" },
            { ">>=", "op_RightShiftAssignment" },
            { ",", "op_Comma" }
        };

        /// <summary>
        /// Here "-" maps to op_UnaryNegation, not to op_Subtraction as in the binary table, and
        /// "true" and "false" are keys like any other token.
        /// </summary>
        private static readonly Dictionary<string, string> _unary = new Dictionary<string, string>
        {
            { "-", "op_UnaryNegation" },
            { "+", "op_UnaryPlus" },
            { "!", "op_LogicalNot" },
            { "~", "op_OnesComplement" },
            { "++", "op_Increment" },
            { "--", "op_Decrement" },
            { "true", "op_True" },
            { "false", "op_False" }
        };

        /// <summary>
        /// Name of the method of a binary operator, or null for an unknown operator.
        /// </summary>
        public static string GetBinaryOperatorMethod(string op)
        {
            return lookup(_binary, op);
        }

        /// <summary>
        /// Name of the method of a unary operator, or null for an unknown operator.
        /// </summary>
        public static string GetUnaryOperatorMethod(string op)
        {
            return lookup(_unary, op);
        }

        private static string lookup(Dictionary<string, string> table, string op)
        {
            string method;
            // The null check comes first because Dictionary.TryGetValue throws on a null key. An
            // absent token such as "**" also yields null.
            if (op == null || !table.TryGetValue(op, out method))
                return null;
            return method;
        }
    }
}
