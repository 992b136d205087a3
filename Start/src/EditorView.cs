using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main;
using MEFEditor.Main.ComponentModel;
using MEFEditor.Main.Editations;
using MEFEditor.Main.Tools;

namespace MEFEditor.Start
{
    /// <summary>
    /// The editor view: the composition points of the solution, and the drawing of the instances
    /// that the selected one creates. It is redrawn when the point or its code changes.
    /// </summary>
    public class EditorView : DockPanel
    {
        private readonly ComboBox _points = new ComboBox();
        private readonly TextBlock _status = new TextBlock();
        private readonly ScrollViewer _diagram = new ScrollViewer();
        private ICompositionPointHandler _selected;
        private IExecutionData _data;
        private bool _redrawQueued;

        /// <summary>
        /// Join points of the current drawing, by instance and import or export.
        /// </summary>
        private readonly Dictionary<Tuple<IInstance, object>, JoinPoint> _joinPoints = new Dictionary<Tuple<IInstance, object>, JoinPoint>();

        /// <summary>
        /// Positions where the user left the drawings, by instance ID; they are kept over redraws.
        /// </summary>
        internal readonly Dictionary<string, Point> Positions = new Dictionary<string, Point>();

        public EditorView()
        {
            SetDock(_points, Dock.Top);
            SetDock(_status, Dock.Top);
            Children.Add(_points);
            Children.Add(_status);
            Children.Add(_diagram);
            _status.Margin = new Thickness(3);
            _diagram.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _diagram.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _diagram.Background = Brushes.White;
            _diagram.MouseRightButtonUp += (sender, e) => e.Handled = ShowMenu(_diagram, mainMenuEditations());

            _points.SelectionChanged += (sender, e) => select((_points.SelectedItem as ComboBoxItem)?.Tag as ICompositionPointHandler);
            ComponentManager.ComponentChange += () => Dispatcher.BeginInvoke(new Action(refreshPoints));
            refreshPoints();
        }

        /// <summary>
        /// The join point of the instance's import or export in the current drawing.
        /// </summary>
        internal JoinPoint GetJoinPoint(IInstance instance, object point)
        {
            var key = Tuple.Create(instance, point);
            JoinPoint joinPoint;
            if (!_joinPoints.TryGetValue(key, out joinPoint))
                _joinPoints[key] = joinPoint = new JoinPoint();
            return joinPoint;
        }

        /// <summary>
        /// Makes the edit, commits it to the documents and logs its errors.
        /// </summary>
        internal void Apply(string description, Func<IEditTransformation, IEditTransformation> edit)
        {
            ILogEntry error = ExceptionTools.ExecutingExceptions(() =>
            {
                if (edit(new NoTransformation()) != null)
                    Services.FlushLanguages();
            }, description);
            if (error != null)
                Log.Entry(error);
        }

        /// <summary>
        /// Opens a menu of the active editations at the target; false when there is none.
        /// </summary>
        internal bool ShowMenu(UIElement target, IEnumerable<IEditation> editations)
        {
            var menu = new ContextMenu { PlacementTarget = target };
            foreach (IEditation editation in editations)
            {
                if (!editation.IsActive)
                    continue;
                var item = new MenuItem { Header = editation.MenuEntry };
                item.Click += (sender, e) => Apply("applying " + editation.MenuEntry, editation.MakeTransformation);
                menu.Items.Add(item);
            }
            menu.IsOpen = menu.Items.Count > 0;
            return menu.IsOpen;
        }

        private IEnumerable<IEditation> mainMenuEditations()
        {
            if (_data == null || _data.EntryMethod == null)
                return new IEditation[0];
            var editations = new List<IEditation>(StaticEditations.GetMainMenuEditations(_data.EntryMethod));
            editations.AddRange(StaticEditations.GetAddComponentEditations(_data.EntryMethod));
            return editations;
        }

        /// <summary>
        /// Lists the composition points anew, keeping the selected one by name.
        /// </summary>
        private void refreshPoints()
        {
            string selectedName = _selected == null ? null : _selected.Name;
            _points.Items.Clear();
            foreach (ICompositionPointHandler point in ComponentManager.CompositionPoints ?? new ICompositionPointHandler[0])
                _points.Items.Add(new ComboBoxItem { Content = point.Name, Tag = point });
            var items = _points.Items.OfType<ComboBoxItem>();
            var toSelect = items.FirstOrDefault(item => (string)item.Content == selectedName) ?? items.FirstOrDefault();
            _points.SelectedItem = toSelect;
            if (toSelect == null)
                select(null);
        }

        private void select(ICompositionPointHandler point)
        {
            if (point == _selected)
                return;
            if (_selected != null)
                _selected.Change -= queueRedraw;
            _selected = point;
            if (_selected != null)
                _selected.Change += queueRedraw;
            queueRedraw();
        }

        private void queueRedraw()
        {
            if (_redrawQueued)
                return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(new Action(redraw));
        }

        /// <summary>
        /// Executes the selected composition point and draws every instance without a parent.
        /// </summary>
        private void redraw()
        {
            _redrawQueued = false;
            _joinPoints.Clear();
            _data = null;
            var canvas = new ViewCanvas(this);
            _diagram.Content = canvas;

            ILogEntry error = Services.TerminationError;
            if (error == null && _selected != null)
            {
                ICompositionPointHandler point = _selected;
                error = ExceptionTools.ExecutingExceptions(() => _data = point.Execute(), "executing " + point.Name);
                if (error == null)
                    error = _data.Error;
                if (_data != null)
                    foreach (IInstance instance in _data.WithoutParentInstances)
                        canvas.DrawInstance(instance);
            }

            if (error != null)
            {
                Log.Entry(error);
                _status.Text = error.Message;
                _status.Foreground = Brushes.Red;
            }
            else
            {
                _status.Text = _data == null ? "No composition point" : string.Format("{0} instances, {1} calls", _data.InstanceCount, _data.CallCount);
                _status.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// The transformation that edits start from: nothing is changed yet.
        /// </summary>
        private class NoTransformation : IEditTransformation
        {
            public IPosition Map(IPosition position)
            {
                return position;
            }

            public IInterpretedLine Map(IInterpretedLine line)
            {
                return line;
            }
        }
    }
}
