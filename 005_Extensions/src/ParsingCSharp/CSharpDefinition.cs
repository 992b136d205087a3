using System;
using System.ComponentModel.Composition;
using System.Linq;
using MEFEditor.ExtensionPoints;
using EnvDTE;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Handles syntax writing operations in format of C# programming language.
    /// </summary>
    [Export(typeof(ILanguageDefinition))]
    internal class CSharpDefinition : ILanguageDefinition
    {
        /// <summary>
        /// C# programming language ID.
        /// </summary>
        public const string CSharpID = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";

        /// <summary>
        /// Gets programming language IDs.
        /// </summary>
        public string[] Languages { get { return new[] { CSharpID }; } }

        /// <summary>
        /// Writes a string into the code.
        /// </summary>
        /// <param name="data">String that will be written. Should be IConvertible.</param>
        /// <param name="position">Position where to write</param>
        /// <param name="length">Length of editation on writing position.</param>
        public void Write(object data, IPosition position, int length)
        {
            // Data must be a string despite the IConvertible note; any other type throws
            // InvalidCastException here.
            string str = (string)data;

            CodeWriter.Write(position, length, str);
        }

        /// <summary>
        /// Reads an element from the code.
        /// </summary>
        /// <param name="position">Read position</param>
        /// <param name="length">Expected length of element.</param>
        /// <returns>Element readed from code.</returns>
        public object Read(IPosition position, int length)
        {
            string code = CodeWriter.Read(position, length);
            return code;
        }

        /// <summary>
        /// Gets the length of element.
        /// </summary>
        /// <param name="element">Element which is inserted.</param>
        /// <returns>Lenght of element.</returns>
        public int Length(object element)
        {
            string str = (string)element;
            return str.Length;
        }

        /// <summary>
        /// Flushes editations to the files.
        /// </summary>
        /// <returns>True if operation success, otherwise false.</returns>
        public bool Flush()
        {
            // Commit reports problems through its return value, so only a null result counts as
            // success.
            return CodeWriter.Commit() == null;
        }

        /// <summary>
        /// Tests if the given position can be navigated to.
        /// </summary>
        /// <param name="position">Navigation pattern</param>
        /// <returns>True if the given position can be navigated to otherwise false.</returns>
        public bool CanNavigate(IPosition position)
        {
            // Only positions whose source is an EnvDTE CodeElement can be navigated; every other
            // source returns false.
            CodeElement element = position.Source as CodeElement;
            return element != null;
        }

        /// <summary>
        /// Navigates to the given position.
        /// Position can be navigated only if <see cref="CanNavigate"/> function returns true.
        /// </summary>
        /// <param name="position">Navigation pattern</param>
        public void Navigate(IPosition position)
        {
            // Callers must check CanNavigate first, because a non-CodeElement source leaves
            // element null here.
            CodeElement element = position.Source as CodeElement;

            element.ProjectItem.Open("{00000000-0000-0000-0000-000000000000}");
            Document doc = element.ProjectItem.Document;
            // The project item may open without a document; navigation then stops quietly.
            if (doc == null)
            {
                return;
            }


            doc.Activate();

            vsCMPart pt;
            // Functions are entered at their body. Other elements start at their first attribute,
            // and position.Offset is counted from that start point.
            if (element.Kind == vsCMElement.vsCMElementFunction)
                pt = vsCMPart.vsCMPartBody;
            else
                pt = vsCMPart.vsCMPartWholeWithAttributes;

            TextPoint point = element.GetStartPoint(pt);

            TextSelection selection = doc.Selection as TextSelection;
            // Example: start point at offset 120 and position.Offset 7 put the caret at 127; false
            // moves the caret without extending the selection.
            selection.MoveToAbsoluteOffset(point.AbsoluteCharOffset + position.Offset, false);
        }

        /// <summary>
        /// Prefers the alias (such as "bool"), then the context's friendly name, and falls back to
        /// the full type name.
        /// </summary>
        private string prettyTypeName(IType type, IContext context)
        {
            if (type.Alias != null)
                return type.Alias;
            if (context != null)
                return context.GetFriendlyTypeName(type);
            return type.FullName;
        }

        /// <summary>
        /// Creates a new object code and stores it to the variable.
        /// </summary>
        /// <param name="varName">Name of variable</param>
        /// <param name="type">Type of object to create</param>
        /// <param name="arguments">Arguments of constructor</param>
        /// <param name="context">Context of code usage</param>
        /// <returns>Code that is inserted</returns>
        public object CreateObject(string varName, IType type, object[] arguments, IContext context)
        {
            string argsStr;
            // Arguments are joined by their ToString with "," and no spaces; null arguments give
            // "()". Example: "var x = new Foo(1,2)", with no semicolon until Line adds one.
            if (arguments != null)
                argsStr = String.Join(",", arguments);
            else
                argsStr = "";

            return String.Format("var {0} = new {1}({2})", varName, prettyTypeName(type,context), argsStr);
        }

        /// <summary>
        /// Creates declaration of variable.
        /// </summary>
        /// <param name="varName">Name of variable</param>
        /// <param name="type">Type of variable</param>
        /// <param name="context">Code context</param>
        /// <returns>Declaration of variable</returns>
        public object Declaration(string varName, IType type, IContext context)
        {
            // Example: "bool flag".
            return String.Format("{0} {1}", prettyTypeName(type, context), varName);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added before a quote
        /// is not doubled again. Example: a"b becomes "a\"b".
        /// </summary>
        private static string createString(string str)
        {
            str = str.Replace("\\", "\\\\");
            return '"' + str.Replace("\"", "\\\"") + '"';
        }

        /// <summary>
        /// Verbatim form escapes only quotes, by doubling them. Example: C:\a"b becomes @"C:\a""b".
        /// </summary>
        private static string createStringRaw(string str)
        {
            str = str.Replace("\"", "\"\"");
            return "@\"" + str + '"';
        }

        /// <summary>
        /// Converts a string to language-specific syntax.
        /// </summary>
        /// <param name="str">String to convert</param>
        /// <returns>Literal code</returns>
        public object StringLiteral(string str)
        {
            // Any backslash selects the verbatim form, which needs no backslash escaping.
            if (str.Contains('\\'))
                return createStringRaw(str);
            else
                return createString(str);
        }

        /// <summary>
        /// Creates typeof code.
        /// </summary>
        /// <param name="type">Type to inspect</param>
        /// <param name="context">Required information about namespaces and so on.</param>
        /// <returns>Code snippet</returns>
        public object TypeOf(IType type, IContext context)
        {
            string typeStr = prettyTypeName(type, context);
            return String.Format("typeof({0})", typeStr);
        }

        /// <summary>
        /// Adds an argument to the argument list.
        /// </summary>
        /// <param name="data">Argument name to insert</param>
        /// <param name="kind">Indicator, if left bound of right bound insertation</param>
        /// <returns>Executed argument code snippet</returns>
        public object AddArgument(object data, ArgumentKind kind)
        {
            // Only string data is accepted; anything else throws.
            string targetScopeName = data as string;
            if (targetScopeName == null)
                throw new ArgumentNullException("targetScopeName cannot be null");

            string strStart = "", strEnd = "";
            // Right-side kinds prefix a comma and FarOnLeft appends one. NearOnLeft, used for an
            // empty list, inserts the bare name. Example: "x" with NearOnRight gives ",x".
            switch(kind)
            {
                case ArgumentKind.FarOnRight:
                case ArgumentKind.NearOnRight:
                    strStart = ",";
                    break;
                case ArgumentKind.FarOnLeft:
                    strEnd = ",";
                    break;
            }
            return strStart + targetScopeName + strEnd;
        }

        /// <summary>
        /// Creates a code of calling function
        /// </summary>
        /// <param name="calledObject">Called object</param>
        /// <param name="functionName">Function name that is called</param>
        /// <param name="arguments">Arguments of function</param>
        /// <returns>Code snippet of function calling.</returns>
        public object Call(object calledObject, string functionName, params object[] arguments)
        {
            // Arguments are joined by their ToString with "," and an empty array gives "()".
            // Example: "obj.Add(a,b)".
            return String.Format("{0}.{1}({2})", calledObject, functionName, String.Join(",", arguments));
        }

        /// <summary>
        /// Creates a code for accessing property.
        /// </summary>
        /// <param name="calledObject">Called object</param>
        /// <param name="propertyName">Property name that is called</param>
        /// <returns>Code snippet</returns>
        public object Property(object calledObject, string propertyName)
        {
            return String.Format("{0}.{1}", calledObject, propertyName);
        }

        /// <summary>
        /// Creates a code statement from code.
        /// </summary>
        /// <param name="data">Mostly code is string</param>
        /// <returns>Code snippet</returns>
        public object Line(object data)
        {
            string str = data as string;
            if (str == null)
                throw new NotSupportedException("Given data has unsupported format");

            // Terminates the statement and adds the platform newline.
            return str + ';' + Environment.NewLine;
        }
    }
}
