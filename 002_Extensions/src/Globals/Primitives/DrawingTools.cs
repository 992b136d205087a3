/*
 * Helpers for the editor's drawings: a title text, a way to shorten long text, and a panel that
 * lists an instance's ID, type and assembly.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Extensions.Globals.Primitives
{
    internal static class DrawingTools
    {
        public static TextBlock GetTitle(string titleText)
        { 
            TextBlock tb = DrawingRoutines.GetText(titleText);
            tb.FontWeight = System.Windows.FontWeights.SemiBold;
            // The title is half again as large as the default text size.
            tb.FontSize = tb.FontSize * 1.5;
            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            tb.Margin = new Thickness(0,0,0,5);
            return tb;
        }

        /// <summary>
        /// Keeps the end of a text that is too long and prefixes it with "...", so the result is
        /// limit characters long. For example, "abcdefghij" with limit 6 keeps "hij" and gives
        /// "...hij".
        /// </summary>
        public static string LimitText(this string text, int limit)
        { 
            if (text.Length > limit)
            { 
                int start = text.Length - limit + 3;
                // With a limit below 3 the start passes the end of the text; Min clamps it, so
                // only "..." remains.
                text = text.Substring(Math.Min(start, text.Length));
                text = "..." + text;
            }
            return text;
        }

        public static StackPanel CreateInstanceDetails(IInstance instance)
        { 
            IType ct = instance.CreationType;
            var to_comply = new StackPanel
            {
                Children =
                {
                    DrawingRoutines.GetHeadingText("Instance ID", instance.ID),
                    DrawingRoutines.GetHeadingText("Instance type", ct.FullName),
                    DrawingRoutines.GetHeadingText("Type assembly", ct.Assembly.Name),
                }
            };
            return to_comply;
        }
    }

   
}
