using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using MEFEditor.ExtensionPoints;

namespace Extensions.Drawing
{
    /// <summary>
    /// Chosen for instances whose type full name matches TypeCatalog's.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    class TypeCatalogDrawingDefinition : IDrawingDefinition
    {
        public string FullName
        {
            get { return typeof(TypeCatalog).FullName; }
        }

        public System.Windows.FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new TypeCatalogDrawing(instance, connector);
        }
    }

    class TypeCatalogDrawing : DrawingPrototype
    {
        /// <summary>
        /// Converted once and shared by all catalog drawings.
        /// </summary>
        static System.Windows.Media.Imaging.BitmapSource icon = MEFEditor.ExtensionPoints.DrawingRoutines.Convert(resources.TypeCatalog_icon);

        public TypeCatalogDrawing(IInstance instance, IDrawingConnector connector) : 
            base("TypeCatalog", instance, icon) 
        {
            MEFEditor.ExtensionPoints.InstanceCanvas canvas = connector.CreateCanvas();
            SetCanvas(canvas);

            drawChildren(instance, canvas);
            
            SetColor("5F6BFC", "0011FC");
        }

        private void drawChildren(IInstance instance, MEFEditor.ExtensionPoints.InstanceCanvas canvas)
        {
            // A missing "_Parts" value, or one of another type, shows an error and leaves the
            // canvas empty.
            var parts = instance.GetData("_Parts") as IEnumerable<IInstance>;
            if (parts == null)
            {
                AddError("Parts cannot be loaded for display");
                return;
            }

            foreach (IInstance child in parts)
            {
                canvas.DrawInstance(child);
            }
        }
    }
}
