using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// One import or export of a composed instance, with the messages that the composition left
    /// on it.
    /// </summary>
    public class JoinPoint
    {
        public readonly IInstance Instance;

        /// <summary>
        /// The IImport or IExport of the instance's component info.
        /// </summary>
        public readonly object Point;

        public string Error;
        public string Warning;

        public JoinPoint(IInstance instance, object point)
        {
            Instance = instance;
            Point = point;
        }
    }
}
