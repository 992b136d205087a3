/*
 * Draws a connection between two points as a red, one-pixel arrow for the editor. JoinLine owns
 * one Arrow shape and exposes it as its drawing; SetPoints moves both ends and then forces the
 * shape to rebuild. Arrow computes its path from the From and To points each time WPF asks for its
 * geometry.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Shapes;

namespace Extensions.Drawing
{
    internal class JoinLine : IJoinLine
    {
        /// <summary>
        /// Created once per JoinLine and reused; SetPoints changes it in place rather than
        /// replacing it.
        /// </summary>
        private Arrow _drawing;

        public System.Windows.UIElement Drawing
        {
            get { return _drawing; }
        }

        /// <summary>
        /// Returns a fresh line with default points and its own Arrow, so the clone shares no shape
        /// with this one.
        /// </summary>
        public IJoinLine Clone()
        {
            return new JoinLine();
        }

        public JoinLine()
        {
            _drawing = new Arrow();
            _drawing.Stroke = Brushes.Red;
            _drawing.StrokeThickness = 1;
        }
        
        public void SetPoints(Point from, Point to)
        {
            _drawing.From = from;
            _drawing.To = to;
            // From and To are plain properties that WPF does not watch, so the shape must be told
            // to rebuild after they change.
            _drawing.UpdateGeometry();
        }
    }

    class Arrow : Shape
    {
        public Point From {get; set;}
        public Point To {get; set;}
        /// <summary>
        /// A hidden flag whose only role is to make WPF re-measure and re-render the arrow when its
        /// value flips.
        /// </summary>
        static DependencyProperty _updateProp = 
            DependencyProperty.Register("Update", typeof(bool), typeof(Arrow), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | 
                FrameworkPropertyMetadataOptions.AffectsRender));

        public void UpdateGeometry()
        {
            // Toggling means every call changes the value, so each call triggers a rebuild even if
            // the points did not change.
            SetValue(_updateProp, !(bool)GetValue(_updateProp));
        }

        protected override Geometry DefiningGeometry
        {
        
            get
            {
                var geo = new StreamGeometry();

                // Direction of the line from From to To; the arrowhead wings are placed relative
                // to it.
                double angle = Math.Atan2(To.Y - From.Y, To.X - From.X);

                int size = 15;
                double radians = 35 * Math.PI / 180;
                double deffAngle = radians / 2;

                Point to = default(Point), to2 = default(Point);
                // Each wing runs 15 units back from the tip at 17.5 degrees to either side of the
                // line. For example, From (0,0) and To (100,0) give wing ends of about (85.7,
                // -4.5) and (85.7, 4.5).
                to.X = -1 * Math.Cos(deffAngle + angle) * size + To.X;
                to.Y = -1 * Math.Sin(deffAngle + angle) * size + To.Y;

                to2.X = -1 * Math.Cos(-deffAngle + angle) * size + To.X;
                to2.Y = -1 * Math.Sin(-deffAngle + angle) * size + To.Y;


                using (StreamGeometryContext ctx = geo.Open())
                {
                    ctx.BeginFigure(From, true /* is filled */, false /* is closed */);
                    ctx.LineTo(To, true /* is stroked */, true /* is smooth join */);

                    
                    ctx.LineTo(to, true, true);
                    // Returns to the tip without stroking, so the second wing also starts at the
                    // tip instead of at the first wing's end.
                    ctx.LineTo(To, false, false);
                    ctx.LineTo(to2, true, true);
                    ctx.Close();
                }

                // Freezing makes the geometry read-only for WPF's rendering.
                geo.Freeze();
                return geo;
            }
        }
    }
}
