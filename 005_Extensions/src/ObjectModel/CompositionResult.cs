using System.ComponentModel.Composition.Hosting;
using MEFEditor;
using MEFEditor.ExtensionPoints;
using System.ComponentModel.Composition;

namespace Extensions.ObjectModel
{
    public class CompositionResult
    {
         public readonly bool Failed;
        public readonly string Error;
        public readonly Join[] Joins;
        public readonly JoinPoint[] Points;
        public CompositionResult(Join[] joins, JoinPoint[] points, string error)
        {
            this.Joins = joins;
            this.Points = points;
            // Any non-null error, even an empty one, marks the composition as failed.
            this.Failed = error != null;
            this.Error = error;
        }
    }
}
