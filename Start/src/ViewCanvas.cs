using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main;
using MEFEditor.Main.Drawing;
using MEFEditor.Main.Tools;

namespace MEFEditor.Start
{
    /// <summary>
    /// Canvas of the editor view: the diagram itself, and every canvas that a drawing asks for.
    /// Drawings that the user has not moved are laid out in rows; joins follow the join points.
    /// </summary>
    internal class ViewCanvas : InstanceCanvas
    {
        /// <summary>
        /// Width at which the rows of drawings wrap.
        /// </summary>
        private const double RowWidth = 900;

        private readonly EditorView _view;
        private readonly List<Join> _joins = new List<Join>();

        public ViewCanvas(EditorView view)
        {
            _view = view;
            Background = Brushes.Transparent;
            LayoutUpdated += (sender, e) => updateJoins();
        }

        public override void DrawInstance(IInstance instance)
        {
            IDrawingDefinition definition = DrawingDefinitionsProvider.GetDefinition(instance.CreationType);
            FrameworkElement drawing = null;
            // A drawing that fails is logged and its instance is shown by its ID.
            ILogEntry error = ExceptionTools.DrawingExceptions(() =>
            {
                if (definition != null)
                    drawing = definition.GetDrawing(instance, new DrawingConnector(_view, instance));
            }, "drawing " + instance.ID);
            if (error != null)
                Log.Entry(error);
            Children.Add(new DrawnItem(_view, instance, drawing ?? new TextBlock { Text = instance.ID }));
        }

        public override void AddJoin(IJoinPoint from, IJoinPoint to, IJoinLine line)
        {
            // One element can have only one parent, so a line already drawn is drawn again as a copy.
            if (VisualTreeHelper.GetParent(line.Drawing) != null)
                line = line.Clone();
            line.Drawing.IsHitTestVisible = false;
            SetZIndex(line.Drawing, 1);
            Children.Add(line.Drawing);
            _joins.Add(new Join { From = (JoinPoint)from, To = (JoinPoint)to, Line = line });
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double x = 0, y = 0, rowHeight = 0;
            var size = new Size();
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var item = child as DrawnItem;
                if (item == null)
                    continue;

                Size desired = item.DesiredSize;
                Point position;
                if (!_view.Positions.TryGetValue(item.Key, out position))
                {
                    if (x > 0 && x + desired.Width > RowWidth)
                    {
                        x = 0;
                        y += rowHeight;
                        rowHeight = 0;
                    }
                    position = new Point(x, y);
                    x += desired.Width;
                    rowHeight = Math.Max(rowHeight, desired.Height);
                }
                SetLeft(item, position.X);
                SetTop(item, position.Y);
                size.Width = Math.Max(size.Width, position.X + desired.Width);
                size.Height = Math.Max(size.Height, position.Y + desired.Height);
            }
            return size;
        }

        /// <summary>
        /// Puts each line between its join points, or hides it while a point is not drawn here.
        /// </summary>
        private void updateJoins()
        {
            foreach (Join join in _joins)
            {
                Point? from = join.From.PointIn(this), to = join.To.PointIn(this);
                join.Line.Drawing.Visibility = from.HasValue && to.HasValue ? Visibility.Visible : Visibility.Collapsed;
                // Lines are only set when they move, as setting them lays the canvas out again.
                if (from.HasValue && to.HasValue && (from != join.DrawnFrom || to != join.DrawnTo))
                {
                    join.DrawnFrom = from;
                    join.DrawnTo = to;
                    join.Line.SetPoints(from.Value, to.Value);
                }
            }
        }

        private class Join
        {
            public JoinPoint From, To;
            public IJoinLine Line;
            public Point? DrawnFrom, DrawnTo;
        }
    }

    /// <summary>
    /// The drawing of one instance on a canvas. It can be moved with the mouse, dropped on another
    /// drawing (offered to that instance's accepters) and has a menu of the instance's editations.
    /// </summary>
    internal class DrawnItem : Border
    {
        private readonly EditorView _view;
        private Point? _dragStart;
        private Point _startPosition;

        public readonly IInstance Instance;

        /// <summary>
        /// Key of the item's position in <see cref="EditorView.Positions"/>.
        /// </summary>
        public string Key { get { return Instance.ID; } }

        public DrawnItem(EditorView view, IInstance instance, FrameworkElement drawing)
        {
            _view = view;
            Instance = instance;
            Child = drawing;
            Margin = new Thickness(10);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = _view.ShowMenu(this, Instance.Editations.GetEditations());
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition((UIElement)Parent);
            _startPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragStart == null)
                return;
            Vector shift = e.GetPosition((UIElement)Parent) - _dragStart.Value;
            _view.Positions[Key] = _startPosition + shift;
            Canvas.SetLeft(this, _startPosition.X + shift.X);
            Canvas.SetTop(this, _startPosition.Y + shift.Y);
            ((UIElement)Parent).InvalidateMeasure();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_dragStart == null)
                return;
            _dragStart = null;
            ReleaseMouseCapture();
            e.Handled = true;

            DrawnItem target = dropTarget(e.GetPosition(_view));
            if (target != null)
                _view.Apply("accepting " + Instance.ID + " by " + target.Instance.ID,
                    (transformation) => target.Instance.Editations.Accept(Instance, transformation));
        }

        /// <summary>
        /// The drawing under the point, unless it is this one, inside it or around it.
        /// </summary>
        private DrawnItem dropTarget(Point point)
        {
            DrawnItem target = null;
            VisualTreeHelper.HitTest(_view,
                (candidate) => candidate == this ? HitTestFilterBehavior.ContinueSkipSelfAndChildren : HitTestFilterBehavior.Continue,
                (result) =>
                {
                    for (DependencyObject element = result.VisualHit; element != null && target == null; element = VisualTreeHelper.GetParent(element))
                        target = element as DrawnItem;
                    return HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(point));
            return target == null || target.IsAncestorOf(this) ? null : target;
        }
    }

    /// <summary>
    /// The connector handed to the drawing of one instance.
    /// </summary>
    internal class DrawingConnector : IDrawingConnector
    {
        private readonly EditorView _view;
        private readonly IInstance _instance;

        public DrawingConnector(EditorView view, IInstance instance)
        {
            _view = view;
            _instance = instance;
        }

        public InstanceCanvas CreateInstanceCanvas()
        {
            return new ViewCanvas(_view);
        }

        public IJoinPoint GetJoinPoint(IInstance instance, object point)
        {
            return _view.GetJoinPoint(instance, point);
        }

        public UIElement GetImport(IImport import)
        {
            return _view.GetJoinPoint(_instance, import).Draw("Import", import.Contract);
        }

        public UIElement GetExport(IExport export)
        {
            return _view.GetJoinPoint(_instance, export).Draw("Export", export.Contract);
        }

        public UIElement GetSelfExport(IExport export)
        {
            return _view.GetJoinPoint(_instance, export).Draw("Self export", export.Contract);
        }
    }

    /// <summary>
    /// An import or export of an instance: its drawing, coloured by its messages, is where joins end.
    /// </summary>
    internal class JoinPoint : IJoinPoint
    {
        private Border _drawing;
        private string _description, _error, _warning;

        public void SetMessages(string error, string warning)
        {
            _error = error;
            _warning = warning;
            update();
        }

        /// <summary>
        /// A new drawing of the point; joins end at the latest one.
        /// </summary>
        public UIElement Draw(string kind, string contract)
        {
            _description = kind + ": " + contract;
            _drawing = new Border
            {
                Child = new TextBlock { Text = contract },
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(3, 1, 3, 1),
                Margin = new Thickness(2),
            };
            update();
            return _drawing;
        }

        /// <summary>
        /// Middle of the point's drawing in the ancestor's coordinates, or null when it is not drawn there.
        /// </summary>
        public Point? PointIn(Visual ancestor)
        {
            if (_drawing == null || !_drawing.IsVisible || !_drawing.IsDescendantOf(ancestor))
                return null;
            return _drawing.TransformToAncestor(ancestor).Transform(new Point(_drawing.ActualWidth / 2, _drawing.ActualHeight / 2));
        }

        private void update()
        {
            if (_drawing == null)
                return;
            _drawing.Background = _error != null ? Brushes.Salmon : _warning != null ? Brushes.Khaki : Brushes.WhiteSmoke;
            _drawing.ToolTip = string.Join("\n", new[] { _description, _error, _warning }.Where((line) => line != null));
        }
    }
}
