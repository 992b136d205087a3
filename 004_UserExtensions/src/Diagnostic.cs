using System.Collections.Generic;
using System.Diagnostics;

namespace UserExtensions
{
    /// <summary>
    ///     A diagnostic object for composition points: a stopwatch which Start and Stop drive,
    ///     and a store of every object handed to Accept.
    ///     The editor does not run this class; DiagnosticDefinition emulates it and
    ///     DiagnosticDrawing draws it, both under this type's full name.
    /// </summary>
    public class Diagnostic
    {
        private readonly Stopwatch _watch = new Stopwatch();

        private readonly List<object> _accepted = new List<object>();

        /// <summary>
        /// Starts, or resumes, measuring time.
        /// </summary>
        public void Start()
        {
            _watch.Start();
        }

        /// <summary>
        /// Stops measuring time; the measured time is kept.
        /// </summary>
        public void Stop()
        {
            _watch.Stop();
        }

        /// <summary>
        /// Keeps every given object, along with those accepted by earlier calls.
        /// </summary>
        /// <param name="accepted">The objects to keep.</param>
        /// <returns>The number of objects accepted so far.</returns>
        public int Accept(params object[] accepted)
        {
            _accepted.AddRange(accepted);
            return _accepted.Count;
        }
    }
}
