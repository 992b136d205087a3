using MEFEditor.ExtensionPoints;
using System.Windows;
using System.Windows.Controls;
using Extensions.Globals.Primitives;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Extensions.ObjectModel;
using Extensions.Globals.Interfaces;

namespace Extensions.Drawing
{
    /// <summary>
    /// Exported through MEF and matched by FullName, so AggregateCatalog instances are drawn with
    /// AggregateCatalogDrawing.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    internal class AggregateCatalogDrawingDefinition : IDrawingDefinition
    {
        #region IDrawingDefinition Members

        public string FullName
        {
            get { return typeof(AggregateCatalog).FullName; }
        }

        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new AggregateCatalogDrawing(instance,connector);
        }

        #endregion
    }
}
