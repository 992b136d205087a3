using Extensions.ObjectModel;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;

namespace Extensions.Drawing
{
    /// <summary>
    /// Drawing for CompositionContainer instances, matched by the type's full name.
    /// </summary>
    [Export(typeof(IDrawingDefinition))]
    internal class CompositionContainerDrawingDefinition : IDrawingDefinition
    {
        public string FullName
        {
            get
            {
                return typeof(System.ComponentModel.Composition.Hosting.CompositionContainer).FullName;
            }
        }

        public System.Windows.FrameworkElement GetDrawing(IInstance instance, IDrawingConnector connector)
        {
            return new CompositionContainerDrawing(instance, connector);
        }
    }

    internal class CompositionContainerDrawing : DrawingPrototype
    {
        static BitmapSource icon = DrawingRoutines.Convert(resources.CompositionCointainer_icon);

        public CompositionContainerDrawing(IInstance instance,
                                           IDrawingConnector connector)
            : base("CompositionContainer", instance, icon)
        {
            var canvas = connector.CreateCanvas();
            SetCanvas(canvas);

            // Children are drawn before joins so the join points being looked up already exist on
            // the canvas.
            drawChildren(instance, canvas);
            drawJoins(instance, canvas, connector);            

            // Color is applied last, once the content and errors are in place.
            SetColor("A9CF54", "84C200");
        }
        private void drawChildren(IInstance instance, 
                                  InstanceCanvas canvas)
        {
            var catalog = instance.GetData("_Catalog") as IInstance;
            if (catalog != null)
            {
                canvas.DrawInstance(catalog);
            }

            // Assumes the container always holds a part list; a missing one throws in the loop
            // below.
            var parts = instance.GetData("_ComposeParts") as List<IInstance>;

            foreach (var item in parts)
            {
                canvas.DrawInstance(item);
            }
        }
        private void drawJoins(IInstance instance, InstanceCanvas canvas, IDrawingConnector connector)
        {
            // Without a composition result only the error is shown and no connection points are
            // drawn.
            var composeResult = instance.GetData("_CompositionResult") as CompositionResult;
            if (composeResult == null)
            {
                AddError("Container wasn't composed");
                return;
            }
            // A failed composition still draws its points and the joins marked as error joins.
            if (composeResult.Failed)
            {
                AddError(composeResult.Error);
            }
            if (composeResult.Points == null)
                return;
            foreach (var point in composeResult.Points)
            {
                // Every point gets its error and warning messages, even if it takes part in no
                // join.
                var jpoint = connector.GetJoinPoint(point.Instance, point.Point);
                jpoint.SetMessages(point.Error, point.Warning);
            }
            foreach (var join in composeResult.Joins)
            {
                var importJoin = join.Import;
                var exportJoin = join.Export;
                var imprt = connector.GetJoinPoint(importJoin.Instance, importJoin.Point);
                var export = connector.GetJoinPoint(exportJoin.Instance, exportJoin.Point);
                // Добавляем соединения, если они укахазны со статусом ошибки и композиция упала по ошибке 
                /// или
                // Соединения с успешным статусом и композиция прошла без ошибок
                if (join.IsErrorJoin == composeResult.Failed)
                {
                    canvas.AddJoin(imprt, export, new JoinLine());
                }
            }
        }

    }
}
