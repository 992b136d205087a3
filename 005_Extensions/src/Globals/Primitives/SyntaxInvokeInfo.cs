using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Hands a parsed syntax tree over as invocation instructions.
    /// </summary>
    internal class SyntaxInvokeInfo : IInvokeInfo
	{
        public SyntaxInvokeInfo(ISynaxTree tree, IParsingServices services)
		{
			Instructions = tree;

			IDependency depSource = services.GetDependency(DependencyType.Chart, tree.SourceElement);
			// The single dependency is the chart of the tree's source element.
			Dependencies = new IDependency[] { depSource };
		}

		#region IInvokeInfo Members

		public string Language
		{
            // This fixed tag names the instruction format of Instructions.
            get { return "SyntaxTree_v1.0"; }
		}

		public object Instructions { get; private set; }

		public IDependency[] Dependencies { get; private set; }

		public bool IsDirty { get { return false; } }

		#endregion

	}
}
