/*
 * Wraps a syntax tree as invoke information for the "SyntaxTree_v1.0" language. It declares a
 * single file dependency on the tree's source element and never reports itself dirty.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    class SyntaxInvokeInfo : IInvokeInfo
    {
        public SyntaxInvokeInfo(ISynaxTree tree, IParsingServices services)
        {
            Instructions = tree;
            IDependency dep = services.GetDependency(DependencyType.File, tree.SourceElement);
            Dependencies = new IDependency[] { dep };
            
        }
        public string Language
        {
            get { return "SyntaxTree_v1.0"; }
        }

        public object Instructions { get; private set; }

        public IDependency[] Dependencies { get; private set; }

        public bool IsDirty
        {
            get { return false; }
        }
    }
}
