/*
 * Draws a type catalog instance as a titled box with an icon, drawing each of its parts inside a
 * canvas supplied by the editor. If the instance has no parts list that can be read, the box shows
 * an error in its place.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Extensions.Drawing
{
    internal class TypeCatalogDrawing : DrawingPrototype
    {
        /// <summary>
        /// One icon bitmap is converted once and shared by every drawing of this kind.
        /// </summary>
        private static BitmapSource icon = 
            DrawingRoutines.Convert(resources.TypeCatalog_icon);

        public TypeCatalogDrawing(IInstance instance, IDrawingConnector connector)
            : base("TypeCatalog", instance, icon)
        {
            InstanceCanvas canvas = connector.CreateInstanceCanvas();
            SetCanvas(canvas);
            drawChildren(instance, canvas);
            SetColor("5F6BFC", "0011FC");
        }

        private void drawChildren(IInstance instance, InstanceCanvas canvas)
        {
            // The parts must be stored as a sequence of instances; anything else, including no
            // data, counts as a failure to load.
            var parts = instance.GetData("_Parts")
                as IEnumerable<IInstance>;
            if (parts == null)
            {
                AddError("Parts cannot be loaded for display");
                return;
            }

            foreach (var part in parts)
                canvas.DrawInstance(part);
        }
    }
}
