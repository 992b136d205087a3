// Stand-in for Visual Studio (not Visual Studio itself): the DTE root object and its events. It
// opens a folder as the solution and raises the solution and text editor events as Visual Studio
// raises them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EnvDTE;
using EnvDTE80;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The root object handed to the editor (<c>Services.SetDTE</c>). Everything happens on the
    /// caller's thread: an event handler runs before the call that raised it returns.
    /// </summary>
    public class StandInDTE : DTE
    {
        private readonly StandInSolution _solution;
        private readonly StandInEvents _events;

        /// <summary>
        /// A stand-in with no solution open.
        /// </summary>
        public StandInDTE()
        {
            _events = new StandInEvents();
            _solution = new StandInSolution(this);
        }

        /// <summary>
        /// A stand-in with the given folder open as the solution.
        /// </summary>
        public StandInDTE(string folder)
            : this()
        {
            _solution.Open(folder);
        }

        public Events Events
        {
            get { return _events; }
        }

        public Solution Solution
        {
            get { return _solution; }
        }

        /// <summary>
        /// Opens the folder as the solution; see <see cref="StandInSolution.Open"/>.
        /// </summary>
        public void OpenFolder(string folder)
        {
            _solution.Open(folder);
        }

        internal StandInEvents StandInEvents
        {
            get { return _events; }
        }

        /// <summary>
        /// Called before the text editor event of an edit, so the compilations see the new text.
        /// </summary>
        internal void OnTextChanged()
        {
            _solution.Changes++;
        }

        internal void RaiseLineChanged(TextBuffer buffer, TextPoint start, TextPoint end, int hint)
        {
            _events.RaiseLineChanged(buffer.TextDocument, start, end, hint);
        }
    }

    /// <summary>
    /// The event objects. Each property gives the same object every time.
    /// </summary>
    internal class StandInEvents : Events2
    {
        private readonly StandInSolutionEvents _solutionEvents = new StandInSolutionEvents();
        private readonly StandInProjectItemsEvents _projectItemsEvents = new StandInProjectItemsEvents();
        private readonly StandInProjectItemsEvents _solutionItemsEvents = new StandInProjectItemsEvents();
        private readonly StandInTextEditorEvents _allTextEvents = new StandInTextEditorEvents();
        private readonly Dictionary<TextDocument, StandInTextEditorEvents> _textEvents = new Dictionary<TextDocument, StandInTextEditorEvents>();

        public SolutionEvents SolutionEvents
        {
            get { return _solutionEvents; }
        }

        /// <summary>
        /// Items that belong to the solution rather than to a project; a folder has none, so this
        /// object never raises an event.
        /// </summary>
        public ProjectItemsEvents SolutionItemsEvents
        {
            get { return _solutionItemsEvents; }
        }

        public ProjectItemsEvents ProjectItemsEvents
        {
            get { return _projectItemsEvents; }
        }

        /// <summary>
        /// Text changes of the given document, or of every document for null.
        /// </summary>
        [IndexerName("TextEditorEvents")]
        public TextEditorEvents this[TextDocument TextDocumentFilter]
        {
            get
            {
                if (TextDocumentFilter == null)
                    return _allTextEvents;
                StandInTextEditorEvents events;
                if (!_textEvents.TryGetValue(TextDocumentFilter, out events))
                    _textEvents[TextDocumentFilter] = events = new StandInTextEditorEvents();
                return events;
            }
        }

        internal StandInSolutionEvents Solution
        {
            get { return _solutionEvents; }
        }

        internal void RaiseLineChanged(TextDocument document, TextPoint start, TextPoint end, int hint)
        {
            StandInTextEditorEvents filtered;
            if (_textEvents.TryGetValue(document, out filtered))
                filtered.Raise(start, end, hint);
            _allTextEvents.Raise(start, end, hint);
        }
    }

    internal class StandInSolutionEvents : SolutionEvents
    {
        public event _dispSolutionEvents_OpenedEventHandler Opened;
        public event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
        public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
        public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;

        internal void RaiseOpened()
        {
            Opened?.Invoke();
        }

        internal void RaiseAfterClosing()
        {
            AfterClosing?.Invoke();
        }
    }

    internal class StandInProjectItemsEvents : ProjectItemsEvents
    {
        public event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
        public event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
    }

    internal class StandInTextEditorEvents : TextEditorEvents
    {
        public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;

        internal void Raise(TextPoint start, TextPoint end, int hint)
        {
            LineChanged?.Invoke(start, end, hint);
        }
    }
}
