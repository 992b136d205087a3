/*
 * Maps generic parameter names of a type to the concrete arguments in one closed type name, so
 * names found in member signatures can be rewritten in terms of those arguments. Create splits the
 * full name into a signature and arguments, asks the assembly for the raw parameter form of that
 * signature, and pairs both argument lists by position. ConvertTypeName first tries the whole
 * name, then rewrites each name segment inside generic brackets, applying the runtime's alias
 * conversion to every translated piece.
 */
using EnvDTE;
using EnvDTE80;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem.UsrDefinitions;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary>
    /// Can translate a type in the generic arguments of the assigned type
    /// </summary>
    internal class TypeSystemInfo
    {
        /// <summary>
        /// Matches a run without &lt;, comma or &gt; that is followed by a comma or &gt;, so only
        /// names inside brackets are rewritten and the outer head stays; with T mapped to
        /// System.String, Dictionary&lt;T,T&gt; becomes
        /// Dictionary&lt;System.String,System.String&gt;.
        /// </summary>
        private static readonly Regex GenericTranslate = new Regex(@"([^<,>]+)([,>])", RegexOptions.Compiled);

        private string[] _params;
        private string[] _values;
        private Dictionary<string, string> _generics = new Dictionary<string, string>();

        public string FullName { get; private set; }
        public string Signature { get; private set; }

        public static TypeSystemInfo Create(IAssembly assembly, string fullName) 
        {
            GenericInfo genericArgs = GenericInfo.Create(fullName);
            // Create returns null on every failure: an unparsed name, an unknown raw name or a
            // mismatched argument count.
            if (genericArgs == null)
                return null;

            string rawGenericParams = assembly.GetRawname(genericArgs.Signature);
            if (rawGenericParams == null)
                return null;

            GenericInfo genericParams = GenericInfo.Create(rawGenericParams);
            // Counts must match because parameters and arguments are paired purely by position.
            if (genericParams == null || genericParams.Arguments.Length != genericArgs.Arguments.Length)
                return null;

            TypeSystemInfo newInst = new TypeSystemInfo(fullName, genericArgs, genericParams);
            return newInst;
        }

        private TypeSystemInfo(string fullName, GenericInfo genericArgs, GenericInfo genericParams)
        {
            FullName = fullName;
            Signature = genericArgs.Signature;

            string[] arguments = genericArgs.Arguments;
            string[] parameters = genericParams.Arguments;
            for (int i = 0; i < arguments.Length; i++)
                _generics.Add(parameters[i], arguments[i]);
            _params = parameters;
            _values = arguments;
        }

        internal string ConvertTypeName(string typeName)
        {
            string translation;
            // The whole name is tried first so a bare parameter such as T is translated without
            // running the regex.
            if (tryTranslate(typeName, out translation))
                return translation;

            return GenericTranslate.Replace(typeName, new MatchEvaluator(typeReplacing));
        }

        private string typeReplacing(Match match)
        {
            string typeName = match.Groups[1].Value;
            string divider = match.Groups[2].Value;

            string translation;
            if (tryTranslate(typeName, out translation)) 
                return translation + divider;

            // Segments with no translation are returned unchanged, including their divider.
            return match.Groups[0].Value;
        }

        private bool tryTranslate(string typeName, out string translation)
        {
            bool replacementFound = false;
            _generics.TryGetValue(typeName, out translation);
            // Falling back to the name itself lets alias conversion still apply to names that are
            // not generic parameters.
            if (translation == null)
                translation = typeName;
            else replacementFound = true;

            string alias = AssemblyLoader.Runtime.ConvertAlias(translation);
            if (alias != null)
            {
                translation = alias;
                replacementFound = true;
            }
            return replacementFound;
        }

        internal string Generic(int position)
        {
            // A position past the last argument yields null instead of an index exception.
            if (!(_values.Length > position))
                return null;

            return _values[position];
        }

        internal string Generic(string parameter)
        {
            string result;
            // An unknown parameter name yields null.
            _generics.TryGetValue(parameter, out result);
            return result;
        }
    }
}
