/*
 * Renders catalog instances as WPF elements for the editor. Each definition class is exported
 * through MEF as an IDrawingDefinition tied to a catalog type's full name, and its GetDrawing
 * builds a new drawing for one instance on every call. Both drawings derive from DrawingPrototype,
 * which places a title, an error list, an info list and a child canvas beside an icon. Subclasses
 * add errors and infos, call SetCanvas once, draw the child instances into that canvas and finally
 * set the colors.
 */
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Extensions.Globals.Primitives.DrawingTools;
using static MEFEditor.ExtensionPoints.DrawingRoutines;

namespace Extensions.Drawing
{
    /// <summary>
    /// FullName ties this definition to DirectoryCatalog, and GetDrawing creates a fresh element on
    /// each call with no caching.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    class DirectoryCatalogDrawingDefinition : IDrawingDefinition
    {
        public string FullName
        {
            get { return typeof(DirectoryCatalog).FullName; }
        }
        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new DirectoryCatalogDrawing(instance, connector);
        }
    }

    /// <summary>
    /// Border shared by the catalog drawings. _content holds the icon canvas first and _layout
    /// after it. _layout stacks the title, errors and infos at the top and gives the remaining
    /// space to the child added last, which is the canvas from SetCanvas.
    /// </summary>
    class DrawingPrototype : Border
    {
        private UIElement _icon;
        private DockPanel _content = new DockPanel(),
                          _layout = new DockPanel();
        private StackPanel _errs = new StackPanel(),
                           _infos = new StackPanel();

        private InstanceCanvas _canvas = null;
        private static BrushConverter _bcConvert = new BrushConverter();

        
        public DrawingPrototype(string titleText, IInstance drawedInstance, BitmapSource icon)
        {
            // With no instance the border is left empty: no title, layout or icon is built.
            if (drawedInstance == null)
                return;

            TextBlock title = GetTitle(titleText);
            StackPanel details = CreateInstanceDetails(drawedInstance);

            details.SetToolTip(25, title);

            _layout.Children.Add(title);
            _layout.Children.Add(_errs);
            _layout.Children.Add(_infos);
            // LastChildFill makes the element added last take the space below the three top-docked
            // panels. That element is meant to be the canvas; anything added to _layout after it
            // would take that space instead.
            _layout.LastChildFill = true;

            DockPanel.SetDock(title, Dock.Top);
            DockPanel.SetDock(_errs, Dock.Top);
            DockPanel.SetDock(_infos, Dock.Top);

            // Content
            Canvas iconCanv = new Canvas();

            _content.Children.Add(iconCanv);
            _content.Children.Add(_layout);

            Image iconImage = new Image();
            if (icon != null)
                iconImage.Source = icon;

            // The fixed 40 by 40 size is what ArrangeOverride later reads through DesiredSize.
            iconImage.Width = 40;
            iconImage.Height = 40;

            this._icon = iconImage;

            iconCanv.Children.Add(iconImage);

            // Border
            this.BorderThickness = new Thickness(2);
            this.Padding = new Thickness(5);

            Child = _content;
            
            this.MinHeight = 140;
            this.MinWidth = 190;
        }
        /// <summary>
        /// Returns null and adds nothing for a null message, so callers can pass a possibly missing
        /// data value straight in, as DirectoryCatalogDrawing does with _Error. Errors stack in
        /// _errs in call order, which sits above the infos because it was docked first.
        /// </summary>
        protected TextBlock AddError(string errorMsg, params object[] formatArgs)
        {
            if (errorMsg == null)
                return null;

            TextBlock error = errorMsg.GetText(formatArgs);
            error.Foreground = Brushes.Red;
            error.FontWeight = FontWeights.DemiBold;

            _errs.Children.Add(error);

            return error;
        }
        /// <summary>
        /// Infos stack in _infos in call order, below all errors and above the canvas.
        /// </summary>
        protected TextBlock AddInfo(string infoMsg, params object[] formatArgs)
        {
            TextBlock info = infoMsg.GetText(formatArgs);

            _infos.Children.Add(info);
            return info;
        }

        /// <summary>
        /// Accepts exactly one non-null canvas per drawing; a second call throws
        /// NotSupportedException. The transparent background lets the border's own background show
        /// through.
        /// </summary>
        protected void SetCanvas(InstanceCanvas canvas)
        {
            if (canvas == null)
                throw new System.ArgumentNullException("canvas");
            if (_canvas != null)
                throw new System.NotSupportedException("Cannot set canvas twice");

            canvas.Background = Brushes.Transparent;
            _layout.Children.Add(_canvas = canvas);
        }
        /// <summary>
        /// Both arguments are hex color strings without the leading '#', which is prepended here
        /// for BrushConverter. The brushes are frozen before they are assigned.
        /// </summary>
        protected void SetColor(string backround, string border)
        {
            var mbackground = _bcConvert.ConvertFrom("#" + backround) as System.Windows.Media.Brush;
            var mborder = _bcConvert.ConvertFrom("#" + border) as System.Windows.Media.Brush;

            mbackground.Freeze();
            mborder.Freeze();

            Background = mbackground;
            BorderBrush = mborder;
        }
                
        /// <summary>
        /// After the normal arrange, pins the icon 20 pixels in from the bottom-right of the
        /// arranged size. For 190 by 140 and a 40 by 40 icon, top is 140 - 40 - 20 = 80 and left is
        /// 190 - 40 - 20 = 130. Because this runs on every arrange, the icon follows the corner as
        /// the drawing grows.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size ret = base.ArrangeOverride(finalSize);

            Canvas.SetTop(_icon, ret.Height - _icon.DesiredSize.Height - 20);
            Canvas.SetLeft(_icon, ret.Width - _icon.DesiredSize.Width - 20);

            return ret;

        }
    }
    /// <summary>
    /// Reads the data that DirectoryCatalogDefinition stores on the instance: _Error, _Path,
    /// _Pattern, _FullPath and _Parts. Each missing string is replaced by placeholder text.
    /// </summary>
    class DirectoryCatalogDrawing : DrawingPrototype
    {
        /// <summary>
        /// Converted once and shared by every DirectoryCatalogDrawing.
        /// </summary>
        private static BitmapSource icon = resources.DirectoryCatalog_icon.Convert();

        public DirectoryCatalogDrawing(IInstance instance, IDrawingConnector connector) : base ("DirectoryCatalog", instance, icon)
        {
            AddError(instance.GetData("_Error") as string);

            // Info
            string path = instance.GetData("_Path") as string ?? "Path is not available";
            string pattern = instance.GetData("_Pattern") as string ?? "Pattern is not available";

            // Only the relative path goes through LimitText with 50; the pattern is shown as is.
            string limitedPath = path.LimitText(50);

            TextBlock info = AddInfo("Path: '{0}'\nPattern: '{1}'", limitedPath, pattern);

            string fullPath = instance.GetData("_FullPath") as string ?? "Absolute path is not available";
            // The absolute-path text is never added to the layout. It reaches the drawing only
            // through SetToolTip together with the info block.
            TextBlock fpath = "Absolute path: '{0}'".GetText(fullPath);

            fpath.SetToolTip(25, info);
            
            // Canvas
            InstanceCanvas canvas = connector.CreateInstanceCanvas();
            SetCanvas(canvas);

            // Drawing the children after SetCanvas still lets them report an error, because _errs
            // is already part of the layout.
            drawChildren(instance, canvas);
            SetColor("F7E967", "F7DF00");
        }

        /// <summary>
        /// Draws each part in order. When _Parts is missing or is not an
        /// IEnumerable&lt;IInstance&gt;, an error is added instead and the canvas stays empty.
        /// </summary>
        private void drawChildren(IInstance instance, InstanceCanvas canvas)
        {
            IEnumerable<IInstance> parts = instance.GetData("_Parts") as IEnumerable<IInstance>;
            if (parts == null)
            {
                AddError("Parts cannot be loaded for display");
                return;
            }

            foreach (IInstance part in parts)
                canvas.DrawInstance(part);
        }
    }

    [Export(typeof(IDrawingDefinition))]
    class AggregateCatalogDrawingDefinition : IDrawingDefinition
    {
        public string FullName
        {
            get { return typeof(AggregateCatalog).FullName; }
        }
        public FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new AggregateCatalogDrawing(instance, connector);
        }
    }

    class AggregateCatalogDrawing : DrawingPrototype
    {
        private static BitmapSource icon = resources.AggegateCatalog_icon.Convert();

        public AggregateCatalogDrawing(IInstance instance, IDrawingConnector connector) : base ("AggregateCatalog", instance, icon)
        {
            // The compose error is shown only when a reporting object exists and its
            // AfterComposeError is non-null. This drawing adds no info lines.
            var reporting = instance.GetData("_Reporting") as Extensions.ObjectModel.AggregateCatalogReporting;
            if (reporting != null && reporting.AfterComposeError != null)
                AddError(reporting.AfterComposeError);

            InstanceCanvas canvas = connector.CreateInstanceCanvas();
            SetCanvas(canvas);

            drawChildren(instance, canvas);
            SetColor("04BFBF", "025959");
        }

        /// <summary>
        /// Child catalogs come from AggregateCatalogDefinition.GetCatalogs rather than from a data
        /// key; a null result adds an error and draws nothing.
        /// </summary>
        private void drawChildren(IInstance instance, InstanceCanvas canvas)
        {
            IEnumerable<IInstance> parts = Extensions.ObjectModel.AggregateCatalogDefinition.GetCatalogs(instance);
            if (parts == null)
            {
                AddError("Catalogs cannot be loaded for display");
                return;
            }

            foreach (IInstance part in parts)
                canvas.DrawInstance(part);
        }
    }
}
