/*
 * Registers the type catalog drawing with the editor for instances of the composition TypeCatalog
 * type.
 */
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.Drawing
{
    [Export(typeof(IDrawingDefinition))]
    internal class TypeCatalogDrawingDefinition : IDrawingDefinition
    {
        public string FullName
        {
            // The editor matches instances to this definition by this full type name.
            get { return typeof(System.ComponentModel.Composition.Hosting.TypeCatalog).FullName; }
        }

        public System.Windows.FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new TypeCatalogDrawing(instance, connector);
        }
    }
    
}
