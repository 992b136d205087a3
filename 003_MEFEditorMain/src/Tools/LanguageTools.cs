/*
 * Maps code-model objects to names the type system uses: the language of a piece of instructions,
 * the special method name of an operator, and an access level taken from a Visual Studio access
 * flag.
 */
using System.Linq;
using EnvDTE;
using MEFEditor.ExtensionPoints;
using Mono.Cecil;

namespace MEFEditor.Main.Tools
{
    /// <summary>
    ///   Static class providing information about language used by given instructions.
    /// </summary>
    internal static class LanguageTools
    {
        /// <summary>
        /// A code element reports its own language, and a Cecil custom attribute counts as "MSIL".
        /// Any other type is logged as an error and gives null, as null input does.
        /// </summary>
        public static string ResolveLanguage(object instructions)
        {
            if (instructions == null)
                return null;            

            if (instructions is CodeElement)
            {
                return (instructions as CodeElement).Language;
            }
            else if (instructions is CustomAttribute)
            {
                return "MSIL";
            }         

            Log.Error("{0} instructions has unknown type", instructions);
            return null;
        }

        /// <summary>
        /// Only the last space-separated word of the name is looked up, as binary with two
        /// parameters and as unary otherwise. If that fails, the method is taken as a conversion:
        /// op_Explicit when the first word is "explicit" in any case, op_Implicit otherwise.
        /// </summary>
        public static string GetOperatorName(CodeFunction fn)
        {
            string fullname = fn.Name;
            var names = fullname.Split(' ');
            if (names.Length < 1)
                return fullname;

            fullname = names.Last();
            string result;
            if (fn.Parameters.Count == 2)
                result = OperatorTools.GetBinaryOperatorMethod(fullname);
            else
                result = OperatorTools.GetUnaryOperatorMethod(fullname);

            if (result != null)
                return result;

            if (names.First().ToLowerInvariant() == "explicit")
                return "op_Explicit";

            return "op_Implicit";
        }

        /// <summary>
        /// Public wins when several flags are set, assembly-or-family gives Internal, and every
        /// other value gives Private.
        /// </summary>
        public static Access GetAccess(vsCMAccess vsCMAccess)
        {
            if (vsCMAccess.HasFlag(vsCMAccess.vsCMAccessPublic))
                return Access.Public;
            else if (vsCMAccess.HasFlag(vsCMAccess.vsCMAccessAssemblyOrFamily))
                return Access.Internal;
            else
                return Access.Private;
        }
    }
}
