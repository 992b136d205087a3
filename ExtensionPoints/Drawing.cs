using System.Windows;
using System.Windows.Controls;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Draws instances of one type (and of its descendants without a drawing of their own).
    /// </summary>
    public interface IDrawingDefinition
    {
        /// <summary>Full name of the drawn type.</summary>
        string FullName { get; }
        /// <summary>Drawing of the instance.</summary>
        FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector);
    }

    /// <summary>
    /// Services of the editor view that drawings use.
    /// </summary>
    public interface IDrawingConnector
    {
        /// <summary>A new canvas on which instances can be drawn.</summary>
        InstanceCanvas CreateInstanceCanvas();
        /// <summary>Join point of the instance's import or export.</summary>
        /// <param name="instance">Instance owning the point.</param>
        /// <param name="point">An <see cref="IImport"/> or <see cref="IExport"/>.</param>
        IJoinPoint GetJoinPoint(IInstance instance, object point);
        /// <summary>Drawing of an import.</summary>
        UIElement GetImport(IImport import);
        /// <summary>Drawing of an export.</summary>
        UIElement GetExport(IExport export);
        /// <summary>Drawing of an export of the component itself.</summary>
        UIElement GetSelfExport(IExport export);
    }

    /// <summary>
    /// Extension methods of <see cref="IDrawingConnector"/>.
    /// </summary>
    public static class DrawingConnectorExtensions
    {
        /// <summary>
        /// A new canvas on which instances can be drawn; the same as
        /// <see cref="IDrawingConnector.CreateInstanceCanvas"/>.
        /// </summary>
        public static InstanceCanvas CreateCanvas(this IDrawingConnector connector)
        {
            return connector.CreateInstanceCanvas();
        }
    }

    /// <summary>
    /// Canvas on which the editor view draws instances inside a drawing.
    /// </summary>
    public abstract class InstanceCanvas : Canvas
    {
        /// <summary>Draws the instance on the canvas.</summary>
        public abstract void DrawInstance(IInstance instance);

        /// <summary>Draws a join between two points; every join needs its own line.</summary>
        public abstract void AddJoin(IJoinPoint from, IJoinPoint to, IJoinLine line);
    }

    /// <summary>
    /// A connection point of an import or export in the editor view.
    /// </summary>
    public interface IJoinPoint
    {
        /// <summary>Shows messages at the point; null for none.</summary>
        void SetMessages(string error, string warning);
    }

    /// <summary>
    /// Line drawn between two join points.
    /// </summary>
    public interface IJoinLine
    {
        /// <summary>The drawn line.</summary>
        UIElement Drawing { get; }
        /// <summary>Sets the end points of the line.</summary>
        void SetPoints(Point from, Point to);
        /// <summary>A new line of the same style, without points.</summary>
        IJoinLine Clone();
    }
}
