using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Holds method targeting patterns announced by access sequences.
    /// </summary>
    class ArgumentNodesContainer
    {
        /// <summary>
        /// Holds the current targeting pattern used to match for the wanted method.
        /// </summary>
        private MethodSearchingPattern _pattern;

        /// <summary>
        /// Returns the current pattern used to match for the targeted method.
        /// </summary>
        public MethodSearchingPattern Pattern{ get { return _pattern; } }

        /// <summary>
        /// Holds a boolean value indicating whether this node has been changed.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Returns true whether this node has been changed in some or the other way.
        /// </summary>
        public bool IsDirty { get => _isDirty; private set => _isDirty = value; }

        /// <summary>
        /// Holds all arguments added by dot access sequences in the current order 
        /// of occurrence.
        /// </summary>
        List<ICodeValueProvider> _arguments = new List<ICodeValueProvider>();

        /// <summary>
        /// Instantiates the ArgumentNodesContainer class.
        /// </summary>
        /// <param name="methodName">The method of the interest.</param>
        public ArgumentNodesContainer(string methodName)
        {
            // The pattern starts with only the method name, and argument types are appended as
            // arguments arrive.
            _pattern = new MethodSearchingPattern(methodName);
        }

        /// <summary>
        /// Adds a new argument provider to the list.
        /// </summary>
        /// <param name="argument">A code value provider instance.</param>
        public void AddArgument(ICodeValueProvider argument)
        {
            var code = argument as ICodeValue;
            // Only providers that are also ICodeValue can mark the container as dirty, and once
            // set the flag is never cleared.
            if (code != null && code.Instance.IsDirty)
                IsDirty = true;
            // Argument types are added in the same order as the arguments, so the pattern and the
            // Arguments array stay aligned.
            _pattern.AddArgument(argument.ReturnedType);
            _arguments.Add(argument);
        }

        /// <summary>
        /// Returns an array of all arguments added to this container object.
        /// </summary>
        public ICodeValueProvider[] Arguments { get { return _arguments.ToArray(); } }
    }
}
