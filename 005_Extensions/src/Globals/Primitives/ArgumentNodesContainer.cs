using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
	/// <summary>
	/// Collects call arguments and, in the same order, their returned types into a search pattern
	/// for the named method.
	/// </summary>
	internal class ArgumentNodesContainer 
	{
		public ArgumentNodesContainer(string methodName)
		{
			_pattern = new MethodSearchingPattern(methodName);
		}

		public void AddArgument(ICodeValueProvider argument)
		{
			// Once any value argument has a dirty instance, IsDirty stays true. Nothing resets it.
			if (argument is ICodeValue && ((ICodeValue)argument).Instance.IsDirty)
				IsDirty = true;
			_pattern.AddArgument(argument.ReturnedType);
			_arguments.Add(argument);
		}

		public ICodeValueProvider[] Arguments
		{
			get { return _arguments.ToArray(); }
		}

		private MethodSearchingPattern _pattern;
		private List<ICodeValueProvider> _arguments = new List<ICodeValueProvider>();

		#region IMethodSyntax Members

		public MethodSearchingPattern Pattern
		{
			get { return _pattern; }
		}

		#endregion

		public bool IsDirty { get; private set; }
	}
}
