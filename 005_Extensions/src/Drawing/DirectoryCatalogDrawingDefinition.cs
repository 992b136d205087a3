using MEFEditor.ExtensionPoints;
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Extensions.Drawing
{
    /// <summary>
    /// Exported through MEF and matched by FullName, so DirectoryCatalog instances are drawn with
    /// DirectoryCatalogDrawing.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    internal class DirectoryCatalogDrawingDefinition : IDrawingDefinition
    {
        #region IDrawingDefinition Members

        public string FullName
        {
            get { return typeof(DirectoryCatalog).FullName; }
        }

        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new DirectoryCatalogDrawing(instance,connector);
        }

        #endregion
    }
}
