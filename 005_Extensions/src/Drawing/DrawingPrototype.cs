using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;

namespace Extensions.Drawing
{
	/// <summary>
	/// Common frame for instance drawings. Title, errors and infos are stacked at the top, an
	/// optional canvas fills the rest, and an icon sits in the lower right.
	/// </summary>
	internal class DrawingPrototype : Border
	{
		private UIElement _icon;
		private InstanceCanvas _canvas;
		private DockPanel _content = new DockPanel();
		private DockPanel _layout = new DockPanel();
		private StackPanel _errs = new StackPanel();
		private StackPanel _infos = new StackPanel();

		public DrawingPrototype(string titleText, IInstance drawedInstance, BitmapSource icon)
		{
			// With no instance nothing is built: no child, no size limits.
			if (drawedInstance == null)
				return;

			var title = DrawingTools.GetTitle(titleText);
			var typeContext = drawedInstance.CreationType;

			var tooltip = new StackPanel
			{
				Children =
				{
					DrawingRoutines.GetHeadingText("Instance ID", drawedInstance.ID),
					DrawingRoutines.GetHeadingText("Instance type", typeContext.FullName),
					DrawingRoutines.GetHeadingText("Type assembly", typeContext.Assembly.Name)
				}
			};
			DrawingRoutines.SetToolTip(tooltip, 25, title);

			_layout.Children.Add(title);
			_layout.Children.Add(_errs);
			_layout.Children.Add(_infos);
			// Children docked Top stack in insertion order. The canvas added later by SetCanvas is
			// the last child, so it takes the remaining space.
			_layout.LastChildFill = true;

			DockPanel.SetDock(title, Dock.Top);
			DockPanel.SetDock(_errs, Dock.Top);
			DockPanel.SetDock(_infos, Dock.Top);

			var content = new Canvas();
			// The icon canvas is added before the layout, so the layout is drawn over the icon.
			_content.Children.Add(content);
			_content.Children.Add(_layout);

			var image = new Image();
			if (icon != null)
				image.Source = icon;
			image.Width = 40;
			image.Height = 40;
			_icon = image;
			content.Children.Add(image);

			BorderThickness = new Thickness(2);
			Padding = new Thickness(5);
			Child = _content;
			MinHeight = 140;
			MinWidth = 190;
		}

		protected TextBlock AddError(string errorMsg, params object[] formatArgs)
		{
			if (errorMsg == null)
				return null;
			var msg = DrawingRoutines.GetText(errorMsg, formatArgs);
			msg.Foreground = Brushes.Red;
			msg.FontWeight = FontWeights.DemiBold;
			_errs.Children.Add(msg);
			return msg;
		}

		protected TextBlock AddInfo(string infoMsg, params object[] formatArgs)
		{
			var txt = DrawingRoutines.GetText(infoMsg, formatArgs);
			_infos.Children.Add(txt);
			return txt;
		}

		/// <summary>
		/// Callable once per drawing. Null or a second call throws.
		/// </summary>
		protected void SetCanvas(InstanceCanvas canvas)
		{
			if (canvas == null)
				throw new ArgumentNullException("canvas");
			if (_canvas != null)
				throw new NotSupportedException("Cannot set canvas twice");
			canvas.Background = Brushes.Transparent;
			_layout.Children.Add(_canvas = canvas);
		}

		/// <summary>
		/// Colors are hex without '#'; for example, "F77167" becomes "#F77167". Freezing makes the
		/// brushes read-only.
		/// </summary>
		protected void SetColor(string backround, string border)
		{
			var bg = (Brush)_bcConvert.ConvertFrom("#" + backround);
			var br = (Brush)_bcConvert.ConvertFrom("#" + border);
			bg.Freeze();
			br.Freeze();
			Background = bg;
			BorderBrush = br;
		}

		/// <summary>
		/// Keeps the icon 20 px from the bottom-right corner. For example, a 190x140 frame with a
		/// 40x40 icon puts it at top 80 and left 130.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			var cnts = base.ArrangeOverride(finalSize);
			System.Windows.Controls.Canvas.SetTop(_icon, cnts.Height - _icon.DesiredSize.Height - 20);
			System.Windows.Controls.Canvas.SetLeft(_icon, cnts.Width - _icon.DesiredSize.Width - 20);
			return cnts;
		}

		static BrushConverter _bcConvert = new BrushConverter();
	}
}
