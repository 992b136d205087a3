using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media.Imaging;
using MEFEditor.ExtensionPoints;
using System.Windows.Controls;
using Extensions.Globals.Primitives;
using System.Windows.Media;
using Extensions.ObjectModel;

namespace Extensions.Drawing
{
    //as prototype
    internal class AggregateCatalogDrawing : DrawingPrototype
    {
        private static BitmapSource icon = DrawingRoutines.Convert(Extensions.Properties.Resources.AggegateCatalog_icon);

        public AggregateCatalogDrawing(IInstance instance, IDrawingConnector connector)
            : base("AggregateCatalog", instance, icon)
        {
            InstanceCanvas canvas = connector.CreateCanvas();
            SetCanvas(canvas);
            drawChildren(instance, canvas);
            SetColor("04BFBF", "025959");
        }

        /// <summary>
        /// A null catalog list shows an error on the drawing instead of throwing, and the canvas
        /// stays empty.
        /// </summary>
        private void drawChildren(IInstance instance, InstanceCanvas canvas)
        {
            List<IInstance> parts = AggregateCatalogDefinition.GetCatalogs(instance);
            // Null means the catalogs could not be read, and this is different from an empty list.
            if (parts == null)
            {
                AddError("Catalogs cannot be loaded for display");
                return;
            }
            foreach (var catalog in parts)
            {
                canvas.DrawInstance(catalog);
            }
        }
    }
}
