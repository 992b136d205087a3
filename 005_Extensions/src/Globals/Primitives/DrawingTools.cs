using System;
using System.Linq;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    static class DrawingTools
    {
        public static System.Windows.Controls.TextBlock GetTitle(string titleText)
        {
            var textBlock    = DrawingRoutines.GetText(titleText);
            textBlock.FontWeight = System.Windows.FontWeights.SemiBold;
            // One and a half times the default text size.
            textBlock.FontSize *= 1.5;
            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            textBlock.Margin = new System.Windows.Thickness(0, 0, 0, 5);
            return textBlock;
        }

        /// <summary>
        /// Keeps the end of the text behind "...". Example: "abcdefghij" with limit 6 gives
        /// "...hij". For limit below 3 the clamps give just "...".
        /// </summary>
        public static string LimitText(string text, int limit)
        {
            if (text.Length <= limit)
                return text;
            text = text.Substring(Math.Max(0, Math.Min(text.Length, text.Length - limit + 3)));
            return "..." + text;
        }
    }
}
