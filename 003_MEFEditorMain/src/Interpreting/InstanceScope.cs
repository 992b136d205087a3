/*
 * Records where a named variable holds an instance in interpreted code: the start line is fixed at
 * construction and the end line is set later by code in this assembly. Both lines belong to the
 * interpretation as it was run, and GetStart and GetEnd translate them through an edit
 * transformation, so callers get the lines as they stand after pending edits.
 */
using System;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Interpreting
{
    class InstanceScope : IInstanceScope
    {
        /// <summary>
        /// Stays null until ScopeEnd is set, so GetEnd called earlier maps a null line.
        /// </summary>
        IInterpretedLine _scopeEnd;

        public InstanceScope(IInstance instance,string variableName, IInterpretedLine scopeStart)
        {
            // All three arguments are required; a scope without a start line, name or instance is
            // rejected.
            if (scopeStart == null)
                throw new ArgumentNullException("scopeStart cannot be null");

            if (variableName == null)
                throw new ArgumentNullException("variable cannot be null");

            if (instance == null)
                throw new ArgumentNullException("instance cannot be null");

            VariableName = variableName;
            ScopeStart = scopeStart;
            Instance = instance;
        }

        public string VariableName { get; private set; }

        public IInstance Instance { get; private set; }

        public IInterpretedLine ScopeStart { get; private set; }

        public IInterpretedLine ScopeEnd
        {
            get
            {
                return _scopeEnd;
            }
            internal set
            {
                // Once set, the end can be replaced but not cleared.
                if (value == null)
                    throw new ArgumentNullException("ScopeEnd cannot be null");
                _scopeEnd = value;
            }
        }
        public IInterpretedLine GetStart(IEditTransformation transformation)
        {
            return transformation.Map(ScopeStart);
        }

        public IInterpretedLine GetEnd(IEditTransformation transformation)
        {
            return transformation.Map(_scopeEnd);
        }
    }
}
