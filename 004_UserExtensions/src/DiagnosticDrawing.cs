using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel.Composition;
using MEFEditor.ExtensionPoints;
using MEFEditor;
using System.Diagnostics;

namespace UserExtensions
{
    /// <summary>
    ///     interface implementation of the IJoinLine, which should wrap a line item in any drawing framework
    /// </summary>
    class JoinLine : IJoinLine
    {
        private Line _drawing;
        public UIElement Drawing
        {
            get { return _drawing; }
        }

        public JoinLine() 
        {
            _drawing = new Line();

            _drawing.Stroke = Brushes.Red;
            _drawing.StrokeThickness = 1;
        }

        public void SetPoints(Point from, Point to)
        {
            _drawing.X1 = from.X;
            _drawing.Y1 = from.Y;

            _drawing.X2 = to.X;
            _drawing.Y2 = to.Y;
        }

        // creates a new line with the same style
        public IJoinLine Clone()
        {
            // A new line with the constructor's red, 1-pixel stroke is returned; the current
            // points are not carried over.
            return new JoinLine();
        }
    }

    /// <summary>
    ///     a drawing definition of the Diagnostic which follows the definition on the runtime extension
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    public class DiagnosticDrawing : IDrawingDefinition
    {
        public String FullName
        {
            get
            {
                return typeof(Diagnostic).FullName;
            }
        }

        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            StackPanel stack = new StackPanel();
            stack.Background = Brushes.LightGreen;
            // These keys and types must match those stored by the Diagnostic constructor, or the
            // casts give null and the drawing throws.
            Stopwatch watch = instance.GetData("watch") as Stopwatch;
            List<IInstance> instances = instance.GetData("instances") as List<IInstance>;

            // the first element of the stackpanel is a text which displays the needed runtime
            TextBlock text = new TextBlock();
            // ElapsedMilliseconds keeps its total across repeated Start and Stop calls and reads 0
            // when Start never ran.
            text.Text = String.Format("{0}ms", watch.ElapsedMilliseconds.ToString());

            // the second is an canvas which describes the actual connections of the added instances during the runtime
            InstanceCanvas canvas = connector.CreateInstanceCanvas();
            // The minimum size keeps the canvas visible even when no instances were accepted.
            canvas.MinHeight = 100;
            canvas.MinWidth = 100;

            // compose the drawing
            stack.Children.Add(text);
            stack.Children.Add(canvas);

            // create lists for the import and export joinings
            List<IJoinPoint> eJoins = new List<IJoinPoint>();
            List<IJoinPoint> iJoins = new List<IJoinPoint>();

            // for every instance fetch its import and export declarations and create join points for each
            foreach(IInstance inst in instances)
            {
                canvas.DrawInstance(inst);

                // In this example we only fetch import and export declarations from the component's direct declaration
                IComponentInfo comp = inst.CreationType.ComponentInfo;
                // Instances whose creation type declares no component are drawn but contribute no
                // join points.
                if (comp == null)
                    continue;

                // save the import points
                foreach (IImport import in comp.Imports)
                    eJoins.Add(connector.GetJoinPoint(inst, import));

                // and the export points
                foreach (IExport export in comp.Exports)
                    iJoins.Add(connector.GetJoinPoint(inst, export));
            }

            // With two imports and two exports, every import is joined to every export, giving 2 ×
            // 2 = 4 lines; matching types or contract names is not checked.
            foreach(IJoinPoint point in eJoins)
            {
                // setting up the messages which might be shown with the components
                point.SetMessages("Import error", "Import warning");

                // join every import point with every export point
                foreach(IJoinPoint point1 in iJoins)
                {
                    // Each join gets its own line object, since one UI element can have only one
                    // parent.
                    canvas.AddJoin(point, point1, new JoinLine());
                }
            }

            // return the crafted drawing
            return stack;
        }
    }
}
