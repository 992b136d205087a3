/*
 * Filters an inner accepter so that only component instances reach it. Any other instance is
 * rejected by returning null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting
{
	internal class ComponentOnlyAccepter : IInstanceAccepter
	{
		public ComponentOnlyAccepter(IInstanceAccepter origAccepter)
		{
            _origAccepter = origAccepter;
		}

		private IInstanceAccepter _origAccepter;

		#region IInstanceAccepter Members

		public IEditTransformation Accept(IInstance instance, IEditTransformation origTransf)
		{
			// Non-components return null at once and are never passed to the wrapped accepter.
			if (!instance.IsComponent)
				return null;
			return _origAccepter.Accept(instance, origTransf);
		}

		#endregion
	}
}
