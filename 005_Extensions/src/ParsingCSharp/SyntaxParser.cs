/*
 * Exposes a C# parser through MEF as an IParser; each parse entry point creates a fresh
 * SyntaxParserWorker per call and hands it the services and invoke info, so calls share no parsing
 * state.
 */
using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Parses a code into the AST.
    /// </summary>
    [Export(typeof(IParser))]
    public class SyntaxParser : IParser
    {
        private static SyntaxParserWorker getWorker()
        {
            return new SyntaxParserWorker();
        }

        public IInvokeInfo ParseMethod(IParsingServices services, IInvokeInfo invokeInfo)
        {
            var worker = getWorker();
            return worker.Parse(services, invokeInfo);
        }

        /// <summary>
        /// Inline parsing follows the same worker path as method parsing.
        /// </summary>
        public IInvokeInfo ParseInline(IParsingServices services, IInvokeInfo invokeInfo)
        {
            var worker = getWorker();
            return worker.Parse(services, invokeInfo);
        }

        /// <summary>
        /// A new one-element array is built on each read, so callers cannot alter it.
        /// </summary>
        public string[] Languages { get { return new[] { "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}" }; } }

        /// <summary>
        /// Indicates if the tests were accepted.
        /// </summary>
        /// <returns>True if all tests pass.</returns>
        public static bool RunTest()
        {
            var sp = new SyntaxParserWorker();
            return sp.RunTest();
        }
    }
}
