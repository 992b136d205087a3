using System;
using System.CodeDom;
using System.Reflection.Emit;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;
using EnvDTE;
using System.Linq;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// A default extension that handles some essential methods of the default
    /// ILanguageExtension interface.
    /// Because of performance reasons, this class does not implement all 
    /// necessary extensions. In fact it is better and faster to carry out some or the other
    /// operations by hand.
    /// </summary>
    [Export(typeof(ILanguageDefinition))]
    class CSharpDefinition : ILanguageDefinition
    {
        /// <summary>
        /// The default C# GUID.
        /// </summary>
        public const string CSharpID = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";
        
        /// <summary>
        /// Returns the current languages supported by this plugin.
        /// </summary>
        public string[] Languages { get { return new string[] { CSharpID }; } }

        /// <summary>
        /// Writes the given data with the given position and the given length.
        /// </summary>
        /// <param name="data">The data to write. The content depends on the plugin.</param>
        /// <param name="position">A position object that determines the position
        /// to insert the data as well as the file to insert it in.</param>
        /// <param name="length">The length of the text to replace starting from the given position.</param>
        public void Write(object data, IPosition position, int length)
        {
            // The data must be a string, otherwise the cast throws InvalidCastException.
            string text = (string)data;
            CodeWriter.Write(position, length, text);
        }

        /// <summary>
        /// Reads the data of the given position and length and returns it.
        /// </summary>
        /// <param name="position">A position object that determines the position
        /// and the file to read from.</param>
        /// <param name="length">The length of the text to read.</param>
        /// <returns>A string that contains the text read in.</returns>
        public object Read(IPosition position, int length)
        {
            return CodeWriter.Read(position, length);
        }

        /// <summary>
        /// Returns the length of the given data container.
        /// </summary>
        /// <param name="element">The data container the length is of the interest of.</param>
        /// <returns>The length of the given data container.</returns>
        public int Length(object element)
        {
            return ((string)element).Length;
        }

        /// <summary>
        /// Flushes all changes made by write and replace operations. 
        /// </summary>
        /// <returns>True if success, false otherwise.</returns>
        public bool Flush()
        {
            // Commit returns null on success, and any other result counts as a failure.
            return CodeWriter.Commit() == null;
        }

        /// <summary>
        /// Returns a boolean value indicating whether the specified
        /// position object can be navigated. 
        /// </summary>
        /// <param name="position">The position to navigate to.</param>
        /// <returns>True if the speciefied position can be navigated.</returns>
        public bool CanNavigate(IPosition position)
        {
            // Only positions whose source is a Visual Studio code model element can be navigated
            // to.
            var code = position.Source as CodeElement;
            return code != null;
        }

        /// <summary>
        /// Navigates to the specified position. Thisn method should only be called
        /// if the specified position has been tested before by CanNavigate.
        /// </summary>
        /// <param name="position">Position to navigate to.</param>
        public void Navigate(IPosition position)
        {
            // If CanNavigate was not checked first, element may be null here and the next line
            // throws.
            var element = position.Source as CodeElement;
            element.ProjectItem.Open(EnvDTE.Constants.vsViewKindPrimary);
            var doc = element.ProjectItem.Document;
            // Opening the item may still leave no document available, in which case navigation
            // stops quietly.
            if (doc == null)
                return;
            doc.Activate();
            var part = EnvDTE.vsCMPart.vsCMPartWholeWithAttributes;
            // For methods the offset is measured from the body start, and for other elements from
            // the start including attributes.
            if (element.Kind == vsCMElement.vsCMElementFunction)
                part = vsCMPart.vsCMPartBody;
            TextPoint point;
            try
            {
                // GetStartPoint throws for parts that the element does not support, and navigation
                // is then abandoned.
                point = element.GetStartPoint(part);
            }
            catch (Exception)
            {
                // C# does not support this properties
                return;
            }
            var sel = doc.Selection as TextSelection;
            // position.Offset is relative to the element start, so it is added to the absolute
            // start offset.
            sel.MoveToAbsoluteOffset(point.AbsoluteCharOffset + position.Offset);
        }

        /// <summary>
        /// Returns the friendly type name of the given type and given context prefix.
        /// </summary>
        /// <param name="type">Type to get prefixed name of.</param>
        /// <param name="context">Context.</param>
        /// <returns>The prefixed type name.</returns>
        private string prettyTypeName(IType type, IContext context)
        {
            // Aliases such as int take precedence, then the context's friendly name, then the full
            // name.
            if (type.Alias != null)
                return type.Alias;
            if (context != null)
                return context.GetFriendlyTypeName(type);
            return type.FullName;
        }

        /// <summary>
        /// Creates a new object.
        /// </summary>
        /// <param name="varName">The name of the object to create.</param>
        /// <param name="type">The type of the new object.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="context">The context containing information about the areal relations of the current operation.</param>
        /// <returns>The object data.</returns>
        public object CreateObject(string varName, IType type, object[] arguments, IContext context)
        {
            string inline;
            // Arguments are joined with no spaces, so (1, 2) gives "var x = new T(1,2)" with no
            // semicolon; Line adds it.
            if (arguments != null)
                inline = string.Join(",", arguments);
            else
                inline = "";
            return string.Format("var {0} = new {1}({2})", varName, prettyTypeName(type, context), inline);
        }

        /// <summary>
        /// Declares a variable by the specified variable name, type and context. 
        /// </summary>
        /// <param name="varName">The name of the variable.</param>
        /// <param name="type">The type of the variable.</param>
        /// <param name="context">The context containing information about the areal relations of the current operation.</param>
        /// <returns>The variable declaration.</returns>
        public object Declaration(string varName, IType type, IContext context)
        {
            return string.Format("{0} {1}", prettyTypeName(type, context), varName);
        }

        /// <summary>
        /// Creates the string literal of the given text.
        /// </summary>
        /// <param name="str">The text to transform to a string.</param>
        /// <returns>The string literal.</returns>
        static string createString(string str)
        {
            // Backslashes must be doubled before quotes and line breaks are escaped, otherwise the
            // backslashes added by that escaping would be doubled again.
            str = str.Replace(@"\", @"\\").Replace("\r", @"\r").Replace("\n", @"\n");
            return "\"" + str.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Creates a raw string literal of the given text.
        /// </summary>
        /// <param name="str">The text to transform to a simple raw string.</param>
        /// <returns>The raw string literal.</returns>
        static string createStringRaw(string str)
        {
            // replace " with ""
            str = str.Replace("\"", "\"\"");
            // In verbatim literals only quotes need escaping, so a"b becomes @"a""b".
            return "@" + "\"" + str + "\"";
        }

        /// <summary>
        /// Creates a string literal by the given string.
        /// </summary>
        /// <param name="str">The string literal represented by a .NET string.</param>
        /// <returns>The string literal.</returns>
        public object StringLiteral(string str)
        {
            // test whether this string is a raw string
            if (str.Contains('\\'))
                return createStringRaw(str);
            // we need to escape " characters
            return createString(str);
        }

        /// <summary>
        /// Creates a type of expression by the given type and context.
        /// </summary>
        /// <param name="type">The type to use in the typeof expression.</param>
        /// <param name="context">The context containing information about the areal relations of the current operation.</param>
        /// <returns>The type of expression.</returns>
        public object TypeOf(IType type, IContext context)
        {
            string name = prettyTypeName(type, context);
            return string.Format("typeof({0})", name);
        }

        /// <summary>
        /// Adds an argument to the specified target scope.
        /// </summary>
        /// <param name="data">The data to the target scope.</param>
        /// <param name="kind">The kind of the given data object.</param>
        /// <returns>The new data containing the inserted argument object.</returns>
        public object AddArgument(object data, ArgumentKind kind)
        {
            var targetScopeName = data as string;
            // A non-string data value is also reported as null here.
            if (targetScopeName == null)
                throw new ArgumentNullException("targetScopeName cannot be null");

            string pre, post;
            pre = post = "";
            // The kind decides which side of the name gets a comma, so the name can be spliced
            // into an existing argument list: a leading comma after other arguments, or a trailing
            // comma before them.
            switch (kind)
            {
                case ArgumentKind.TR_I1:
                case ArgumentKind.TR_I2:
                    pre = ",";
                    break;
                case ArgumentKind.TR_I0:
                    post = ",";
                    break;
                case ArgumentKind.TR_I0_I1_I2:
                default:
                    break;
            }

            return pre + targetScopeName + post;
        }

        /// <summary>
        /// Calls the given function with the given calledObject and a possible
        /// array of arguments as function parameters.
        /// </summary>
        /// <param name="calledObject">The object of the function to call.</param>
        /// <param name="functionName">The name of the methos to call.</param>
        /// <param name="arguments">A possibly null argument list.</param>
        /// <returns>The call to the specified function by the called object
        /// and possible arguments.</returns>
        public object Call(object calledObject, string functionName, params object[] arguments)
        {
            // A null arguments array makes string.Join throw, and an empty array gives
            // "obj.Name()".
            return string.Format("{0}.{1}({2})", calledObject, functionName, 
                string.Join(",", arguments));
        }

        /// <summary>
        /// Returns a property access call by the specified calledObject and a given
        /// propertyName.
        /// </summary>
        /// <param name="calledObject">The called object.</param>
        /// <param name="propertyName">The name of the wanted property.</param>
        /// <returns>The property access of the given calledObject.</returns>
        public object Property(object calledObject, string propertyName)
        {
            return string.Format("{0}.{1}", calledObject, propertyName);
        }

        /// <summary>
        /// Returns a line of the given data set.
        /// </summary>
        /// <param name="data">The data to declare a call of.</param>
        /// <returns>The data as statement call.</returns>
        public object Line(object data)
        {
            var text = data as string;
            if (text == null)
                throw new NotSupportedException("Given data has unsupported format");
            // Each line ends with a semicolon and the platform newline.
            return text + ";" + Environment.NewLine;
        }
    }
}
