using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Helpers for drawings; they can be called as extension methods.
    /// </summary>
    public static class DrawingRoutines
    {
        /// <summary>
        /// Converts a bitmap (e.g. an icon resource) to a WPF image source.
        /// </summary>
        public static BitmapSource Convert(this System.Drawing.Bitmap image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var result = new BitmapImage();
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                return result;
            }
        }

        /// <summary>
        /// Text block with the formatted text.
        /// </summary>
        /// <param name="format">Text, or a format string of <paramref name="args"/>.</param>
        /// <param name="args">Format arguments.</param>
        public static TextBlock GetText(this string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            return new TextBlock { Text = text };
        }

        /// <summary>
        /// Text block with a bold heading followed by the text.
        /// </summary>
        public static TextBlock GetHeadingText(string heading, string text)
        {
            var result = new TextBlock();
            result.Inlines.Add(new Bold(new Run(heading + ": ")));
            result.Inlines.Add(new Run(text));
            return result;
        }

        /// <summary>
        /// Shows the content as the tooltip of the target.
        /// </summary>
        /// <param name="toolTipContent">Content of the tooltip.</param>
        /// <param name="initialShowDelay">Milliseconds before the tooltip shows.</param>
        /// <param name="target">Element that gets the tooltip.</param>
        public static void SetToolTip(this FrameworkElement toolTipContent, int initialShowDelay, FrameworkElement target)
        {
            target.ToolTip = new ToolTip { Content = toolTipContent };
            ToolTipService.SetInitialShowDelay(target, initialShowDelay);
        }
    }
}
