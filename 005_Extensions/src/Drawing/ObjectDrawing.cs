using MEFEditor.ExtensionPoints;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Extensions.Drawing
{
    /// <summary>
    /// Fallback drawing registered for System.Object, so any instance without a more specific
    /// definition gets this box.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    internal class ObjectDrawingDefinition : IDrawingDefinition
    {        
        public string FullName
        {
            get
            {
                return "System.Object";
            }
        }

        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new ObjectDrawing(instance, connector);
        }
    }

    /// <summary>
    /// Box with imports docked left, exports right, self exports on top and the type content
    /// filling the rest.
    /// </summary>
    internal class ObjectDrawing : DockPanel
    {        
        private Canvas _icon;
        private IDrawingConnector _connector;
        private StackPanel imports = new StackPanel();
        private StackPanel exports = new StackPanel();
        private StackPanel selfExports = new StackPanel();
        private StackPanel content = new StackPanel();
        private Border contentWrap = new Border();
        public ObjectDrawing(IInstance instance, IDrawingConnector connector)
        {
            Background = null;
            _connector = connector;
            // Children added first keep their docked sides; the last child (contentWrap) fills the
            // remaining space because of LastChildFill.
            LastChildFill = true;
            Children.Add(imports);
            Children.Add(exports);
            Children.Add(selfExports);
            Children.Add(contentWrap);
            selfExports.HorizontalAlignment = HorizontalAlignment.Center;
            selfExports.Orientation = Orientation.Horizontal;
            selfExports.Margin = new Thickness(10, 0, 10, 0);
            imports.VerticalAlignment = exports.VerticalAlignment = VerticalAlignment.Center;
            
            DockPanel.SetDock(selfExports, Dock.Top);
            DockPanel.SetDock(contentWrap, Dock.Bottom);
            DockPanel.SetDock(imports, Dock.Left);
            DockPanel.SetDock(exports, Dock.Right);

            var text = new TextBlock();
            text.Text = instance.Type.FullName;
            // Minimum size leaves room for the icon drawn in the lower right corner.
            content.MinHeight = 90;
            content.MinWidth = 100;
            content.Children.Add(text);

            // A Canvas takes no layout space, so the icon overlaps the text instead of growing the
            // box.
            var overlap = new Canvas();
            content.Children.Add(overlap);
            _icon = CreateIcon(0.7);
            overlap.Children.Add(_icon);
            

            contentWrap.CornerRadius = new CornerRadius(10);            
            contentWrap.Child = content;
            contentWrap.BorderBrush = Brushes.Gray;
            contentWrap.BorderThickness = new Thickness(1);

            // A starting instance gets a thick green border and a tooltip in place of the thin
            // gray one.
            if (instance.IsStartingInstance)
            {
                contentWrap.BorderThickness = new Thickness(4);
                contentWrap.BorderBrush = Brushes.Green;
                var myInfoText = DrawingRoutines.GetText("Composition point start instance");
                DrawingRoutines.SetToolTip(myInfoText, 25, contentWrap);                
            }

            contentWrap.Background = new LinearGradientBrush(Colors.LightBlue, Colors.White, 0);
            contentWrap.Padding = new Thickness(5);
            fillImportsExports(instance);
        }
        /// <summary>
        /// Builds the part icon: one large rectangle with two small tabs on its left edge; all
        /// sizes scale together, so scale 0.7 gives a 58.1 x 34.3 canvas.
        /// </summary>
        protected Canvas CreateIcon(double scale)
        {
            var canvas = new Canvas();

            var part1 = new System.Windows.Shapes.Rectangle();
            var part2 = new System.Windows.Shapes.Rectangle();
            var part3 = new System.Windows.Shapes.Rectangle();

            canvas.Children.Add(part1);
            canvas.Children.Add(part2);
            canvas.Children.Add(part3);
          
            part1.Width = 65 * scale;
            part1.Height = 49 * scale;
            part2.Width = part3.Width = 35 * scale;
            part2.Height = part3.Height = 13 * scale;

            Canvas.SetLeft(part1, 18 * scale);
            Canvas.SetTop(part2, 7 * scale);
            Canvas.SetTop(part3, 30 * scale);

            canvas.Height = 49 * scale;
            canvas.Width = 83 * scale;

            var stroke = part3.Stroke = part2.Stroke = part1.Stroke = Brushes.Black;
            part1.Fill = part2.Fill = part3.Fill = Brushes.White;

            return canvas;
        }
        static BitmapSource icon = DrawingRoutines.Convert(resources.Component_icon);
        
       

        /// <summary>
        /// Types without component info show no connectors.
        /// </summary>
        private void fillImportsExports(IInstance instance)
        {
            var info = instance.Type.ComponentInfo;
            if (info == null)
                return;
            foreach (var imprt in info.Imports)
            {
                imports.Children.Add(_connector.GetImport(imprt));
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

        /// <summary>
        /// Icon position depends on the final size, so it is set after arranging: for a 200 x 150
        /// box with border 1 and scale 0.7 it sits at left 200-58.1-15-1 = 125.9, top 150-34.3-30-1
        /// = 84.7.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var res = base.ArrangeOverride(finalSize);
            Canvas.SetTop(_icon, contentWrap.ActualHeight 
                                 - _icon.Height - 30
                                 - contentWrap.BorderThickness.Bottom);
            Canvas.SetLeft(_icon, contentWrap.ActualWidth 
                                 - _icon.Width - 15
                                 - contentWrap.BorderThickness.Right);
            return res;
        }
        
        /// <summary>
        /// Imports and exports are pushed down 30 units when self exports occupy the top strip,
        /// keeping them from overlapping it.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            float selfAtrHei = 0;
            if (selfExports.Children.Count > 0)
            {
                selfAtrHei = 30;
            }
            imports.Margin = exports.Margin =
                 new Thickness(0, selfAtrHei, 0, 0);
            return base.MeasureOverride(constraint);
        }
    }
}
