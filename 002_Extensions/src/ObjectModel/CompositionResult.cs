/*
 * Bundles the joins, join points and error message of a composition; Failed is derived as true
 * exactly when an error string is given.
 */
using MEFEditor.ExtensionPoints;
using System.Windows;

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
            Joins = joins;
            Points = points;
            Failed = error != null;
            Error = error;
        }
    }
}
