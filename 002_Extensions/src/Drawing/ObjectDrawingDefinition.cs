/*
 * Supplies the visual for instances of System.Object. The exported definition hands out an
 * ObjectDrawing, which is a DockPanel with import connectors on the left, export connectors on the
 * right, self-export connectors across the top and a rounded content box that fills the rest. The
 * constructor runs layout, appearance and connector filling in that order, then sets the title and
 * its tooltip. The connector elements come from the supplied IDrawingConnector, and the panel only
 * positions them. During measure the side columns are pushed down when self exports exist, and
 * during arrange the three-rectangle icon is pinned near the lower-right corner of the content
 * box.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using MEFEditor;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Extensions.Drawing
{
    /// <summary>
    /// Exported as an IDrawingDefinition so a composition container can find it, and FullName binds
    /// it to System.Object instances.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    class ObjectDrawingDefinition: IDrawingDefinition
    {
        #region IDrawingDefinition Members

        public string FullName
        {
            get { return "System.Object"; }
        }

        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            // Each call builds a new drawing, and nothing is shared between instances.
            return new ObjectDrawing(instance, connector);
        }

        #endregion

    }


    class ObjectDrawing : DockPanel
    {
        TextBlock title = new TextBlock();
        StackPanel imports = new StackPanel();
        StackPanel exports = new StackPanel();
        StackPanel selfExports = new StackPanel();
        StackPanel content = new StackPanel();
        Border contentWrap = new Border();

        /// <summary>
        /// Kept so fillImportsExports can ask it for every connector element.
        /// </summary>
        IDrawingConnector _connector;

        public ObjectDrawing(IInstance instance, IDrawingConnector connector)
        {
            // setLayout also creates _icon, which ArrangeOverride reads, so it must run here
            // before the first layout pass.
            _connector = connector;

            // layout
            setLayout(instance);

            // colors 
            setAppearance(instance);

            // fill imports and exports
            fillImportsExports(instance);



            // The title uses CreationType, while fillImportsExports reads instance.Type for
            // component info.
            title.Text = instance.CreationType.FullName;
            var instanceDetails = DrawingTools.CreateInstanceDetails(instance);

            // Hovering the title shows the instance details built just above.
            DrawingRoutines.SetToolTip(instanceDetails, 25, title);
        }

        private void setAppearance(IInstance instance)
        {
            // With a null background, the space outside the content box is left unpainted.
            Background = null;

            contentWrap.CornerRadius = new CornerRadius(10f);
            contentWrap.Child = content;
            contentWrap.BorderBrush = Brushes.Gray;
            contentWrap.BorderThickness = new Thickness(1);

            // A starting instance gets a 4-pixel green border. Because ArrangeOverride subtracts
            // BorderThickness.Right and Bottom, the icon moves 3 pixels further inward than with
            // the 1-pixel gray border.
            if(instance.IsStartingInstance){
                contentWrap.BorderThickness = new Thickness(4);
                contentWrap.BorderBrush = Brushes.Green;
                var tb = DrawingRoutines.GetText("Composition point start instance");
                DrawingRoutines.SetToolTip(tb, 25, contentWrap);
            }

            // An angle of 0 runs the gradient horizontally, from light blue on the left to white
            // on the right.
            contentWrap.Background = new LinearGradientBrush(Colors.LightBlue, Colors.White, 0);
            contentWrap.Padding = new Thickness(5);
        }

        private void setLayout(IInstance instance)
        {
            // With LastChildFill, the last child added, contentWrap, takes all remaining space and
            // its Dock.Bottom setting has no effect, so it must stay last in Children.
            LastChildFill = true;
            Children.Add(imports);
            Children.Add(exports);
            Children.Add(selfExports);
            Children.Add(contentWrap);


            selfExports.HorizontalAlignment = HorizontalAlignment.Center;
            selfExports.Orientation = Orientation.Horizontal;
            selfExports.Margin = new Thickness(10, 0, 10, 0);
            imports.VerticalAlignment = exports.VerticalAlignment = VerticalAlignment.Center;

            SetDock(selfExports, Dock.Top);
            SetDock(contentWrap, Dock.Bottom);
            SetDock(imports, Dock.Left);
            SetDock(exports, Dock.Right);


            // The 100 by 90 minimum leaves room for the title and for the icon, which is 58.1 by
            // 34.3 at scale 0.7.
            content.MinHeight = 90;
            content.MinWidth = 100;
            content.Children.Add(title);
            setIcon();
        }
        
        private void setIcon()
        {
            // The host canvas has no size of its own. The icon inside it is positioned absolutely
            // in ArrangeOverride, measured from this canvas's origin just below the title.
            var iconBorder = new Canvas();
            content.Children.Add(iconBorder);

            _icon = createIcon(0.7);

            iconBorder.Children.Add(_icon);
        }

        Canvas _icon;

        /// <summary>
        /// Draws a 65x49 body shifted 18 to the right and two 35x13 tabs at the left edge, 7 and 30
        /// down, all multiplied by scale. At 0.7 the body is 45.5x34.3.
        /// </summary>
        private Canvas createIcon(double scale)
        {
            var canvas = new Canvas();
            var rec1 = new Rectangle();  
            var rec2 = new Rectangle();
            var rec3 = new Rectangle();
            
            canvas.Children.Add(rec1);
            canvas.Children.Add(rec2);
            canvas.Children.Add(rec3);

            rec1.Width = 65*scale;
            rec1.Height = 49 * scale;
            rec3.Width = rec2.Width = 35 * scale;
            rec3.Height = rec2.Height = 13 * scale;

            Canvas.SetLeft(rec1, 18*scale);

            Canvas.SetTop(rec2, 7 * scale);
            Canvas.SetTop(rec3, 30 * scale);
            

            // Canvas does not size itself from its children, so the size is set here explicitly.
            // ArrangeOverride depends on these Height and Width values: 83 is the 18 offset plus
            // the 65 body width.
            canvas.Height = 49 * scale;
            canvas.Width = 83 * scale;

            rec1.Stroke = rec2.Stroke = rec3.Stroke = Brushes.Black;
            rec1.Fill = rec2.Fill = rec3.Fill = Brushes.White;

            return canvas;

        }
 
        private void fillImportsExports(IInstance instance)
        {

            IComponentInfo info = instance.Type.ComponentInfo;

            // Without component info the instance gets no connectors, and all three connector
            // panels stay empty.
            if (info == null)
                return;

            foreach (var import in info.Imports)
            {
                imports.Children.Add(_connector.GetImport(import));
            }

            foreach (var export in info.Exports)
            {
                exports.Children.Add(_connector.GetExport(export));
            }

            foreach (var export in info.SelfExports)
            {
                selfExports.Children.Add(_connector.GetSelfExport(export));
            }
        }
       
        // icon original position
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base arrange runs first so that contentWrap.ActualHeight and ActualWidth reflect
            // this pass.
            Size ret = base.ArrangeOverride(finalSize);

            // Example: a content box 120 high with a 1-pixel border gives a top of 120 - 34.3 - 30
            // - 1 = 54.7, counted from the icon canvas's origin.
            Canvas.SetTop(_icon, contentWrap.ActualHeight - _icon.Height - 30 - contentWrap.BorderThickness.Bottom);
            Canvas.SetLeft(_icon, contentWrap.ActualWidth - _icon.Width - 15 - contentWrap.BorderThickness.Right);

            return ret;
        }

        // arange self exports to reflect height of element
        protected override Size MeasureOverride(Size constraint)
        {
            
            // The side columns are vertically centred, so a 30-pixel top margin moves their centre
            // down by 15 to clear the self-export row.
            float top = 0;
            if (selfExports.Children.Count > 0)
                top = 30;

            imports.Margin = exports.Margin = new Thickness(0, top, 0, 0);

            return base.MeasureOverride(constraint);
        }

        static System.Windows.Media.Imaging.BitmapSource icon = DrawingRoutines.Convert(resources.Component_icon);
    }
}
