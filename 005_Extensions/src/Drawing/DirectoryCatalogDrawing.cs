using System;
using System.Collections.Generic;
using System.Text;
using MEFEditor.ExtensionPoints;
using System.Windows;
using System.Windows.Media.Imaging;
using Extensions.ObjectModel;
using Extensions.Globals.Primitives;
using System.Windows.Controls;

namespace Extensions.Drawing
{
    //as prototype
    internal class DirectoryCatalogDrawing : DrawingPrototype
    {
        private static BitmapSource icon = DrawingRoutines.Convert(Extensions.Properties.Resources.DirectoryCatalog_icon);

        public DirectoryCatalogDrawing(IInstance instance, IDrawingConnector connector)
            : base ("DirectoryCatalog", instance, icon)
        {
            AddError(instance.GetData("_Error") as string);

            // The path is cut to 50 characters for display, and the full absolute path appears in
            // the tooltip instead.
            string name = DrawingTools.LimitText((instance.GetData("_Path")).ToString(), 50);
            TextBlock info = AddInfo("Path: '{0}'\nPattern: '{1}'", name, instance.GetData("_Pattern"));
            TextBlock absolute = DrawingRoutines.GetText("Absolute path: '{0}'", instance.GetData("_FullPath"));
            DrawingRoutines.SetToolTip(absolute, 25, info);
            InstanceCanvas canvas = connector.CreateCanvas();
            SetCanvas(canvas);
            drawChildren(instance, canvas);
            SetColor("F7E967", "F7DF00");
        }

        private void drawChildren(IInstance instance, InstanceCanvas canvas)
        {
            // _Parts must hold an IEnumerable of IInstance; any other value, or none, shows an
            // error instead of the parts.
            IEnumerable<IInstance> parts = instance.GetData("_Parts") as IEnumerable<IInstance>;
            if (parts == null)
            {
                AddError("Parts cannot be loaded for display");
                return;
            }
            foreach (var part in parts)
            {
                canvas.DrawInstance(part);
            }
        }
    }
}
