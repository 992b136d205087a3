/*
 * Splits a generic type name into a signature with the type arguments stripped out and the list of
 * those arguments, so names that differ only in their arguments share one signature. Create wraps
 * the result in an instance, and GetSignature returns only the signature. Both give null when
 * nested angle brackets do not balance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    class GenericInfo
    {
        GenericInfo(string signature, string[] arguments)
        {
            Arguments = arguments;
            Signature = signature;
        }

        public string[] Arguments
        {
            get;
            private set;
        }

        public string Signature
        {
            get;
            private set;
        }

        public static GenericInfo Create(string name)
        {
            string signature;
            var args = parseGeneric(name, out signature);
            
            if (args == null)
                return null;

            return new GenericInfo(signature, args);
        }

        /// <summary>
        /// Copies characters to the signature until a '&lt;', then collects argument text. It
        /// counts nested '&lt;' and '&gt;' so that only a top-level ',' or the closing '&gt;' ends
        /// an argument, and nested brackets stay in the argument text. Example:
        /// "Dict&lt;string,List&lt;int&gt;&gt;" gives signature "Dict&lt;,&gt;" with arguments
        /// "string" and "List&lt;int&gt;"; "Outer&lt;int&gt;.Inner&lt;string&gt;" gives
        /// "Outer&lt;&gt;.Inner&lt;&gt;" with two arguments. A name without '&lt;' gives itself as
        /// the signature and an empty array, not null.
        /// </summary>
        static string[] parseGeneric(string name, out string signature)
        {
            signature = null;
            bool indexer = true;

            StringBuilder sigBuilder = new StringBuilder();

            List<string> typeArgs = new List<string>();
            StringBuilder currentType = new StringBuilder(); //Type argument in work

            int depth=0;

            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                if (indexer)
                {
                    sigBuilder.Append(ch);
                    if (ch == '<')
                        indexer = false;
                    continue;
                }
                switch (ch)
                {
                    case '<':
                        depth++;
                        break;
                    case '>':
                        depth--;
                        break;
                    default:
                        break;
                }
                if (depth < 0)
                {
                    indexer = true;
                    sigBuilder.Append(">");
                    typeArgs.Add(currentType.ToString());
                    currentType.Length = 0;
                    depth = 0;
                    continue;
                }
                if (depth == 0 && ch == ',')
                {
                    typeArgs.Add(currentType.ToString());
                    currentType.Length = 0;
                    sigBuilder.Append(ch);
                    continue;
                }
                currentType.Append(ch);
            }
            if (depth != 0)
                return null;
            
            signature = sigBuilder.ToString();
            return typeArgs.ToArray();
        }

        internal static string GetSignature(string fullname)
        {
            string signature;
            if (parseGeneric(fullname, out signature) != null)
                return signature;
            return null;
        }
    }
}
