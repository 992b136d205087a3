using System;
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
    /// <summary>
    /// Editation that runs an action, such as opening a folder, and changes no source.
    /// </summary>
    class ActionEditation : IEditation
    {
        public ActionEditation(string menuEntry, Action action)
        {
            _action = action;
            MenuEntry = menuEntry;
            IsActive = true;
        }

        public bool IsActive { get; set; }

        public string MenuEntry
        { get; private set; }

        /// <summary>
        /// Runs the action; no transformation is returned, as nothing is written.
        /// </summary>
        public IEditTransformation MakeTransformation(IEditTransformation origTransform)
        {
            _action();
            return null;
        }

        private Action _action;
    }
}
