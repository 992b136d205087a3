namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// A line of an interpreted method.
    /// </summary>
    public interface IInterpretedLine
    {
        /// <summary>Method that contains the line.</summary>
        IInterpretedMethod ContainingMethod { get; }
        /// <summary>Position of the line in its method's run; later lines have higher indexes.</summary>
        int Index { get; }
        /// <summary>Start of the line in the code.</summary>
        IPosition LineStart { get; }
        /// <summary>End of the line in the code.</summary>
        IPosition LineEnd { get; }
        /// <summary>The line after, or null.</summary>
        IInterpretedLine Next { get; }
        /// <summary>Start of the line after the transformation.</summary>
        IPosition GetStart(IEditTransformation transformation);
        /// <summary>End of the line after the transformation.</summary>
        IPosition GetEnd(IEditTransformation transformation);
        /// <summary>The line after, after the transformation.</summary>
        IInterpretedLine GetNext(IEditTransformation transformation);
        /// <summary>Borders recorded for the line.</summary>
        object[] Borders { get; }
    }

    /// <summary>
    /// A method as it was interpreted.
    /// </summary>
    public interface IInterpretedMethod
    {
        /// <summary>Start of the method's body.</summary>
        IPosition Start { get; }
        /// <summary>Static context of the method.</summary>
        IContext Context { get; }
        /// <summary>Scopes of variables that held the instance in this method.</summary>
        IInstanceScope[] GetScopes(IInstance instance);
    }

    /// <summary>
    /// Where an instance appeared while interpreting.
    /// </summary>
    public interface IInterpretingInfo
    {
        /// <summary>Methods in which the instance appeared.</summary>
        IInterpretedMethod[] GetMethods(IInstance instance);
    }

    /// <summary>
    /// Lines over which a variable holds an instance.
    /// </summary>
    public interface IInstanceScope
    {
        /// <summary>Name of the variable.</summary>
        string VariableName { get; }
        /// <summary>First line of the scope.</summary>
        IInterpretedLine ScopeStart { get; }
        /// <summary>First line of the scope after the transformation.</summary>
        IInterpretedLine GetStart(IEditTransformation transformation);
        /// <summary>Last line of the scope after the transformation.</summary>
        IInterpretedLine GetEnd(IEditTransformation transformation);
    }

    /// <summary>
    /// Result of running a composition point.
    /// </summary>
    public interface IExecutionData
    {
        /// <summary>Whether the result is out of date.</summary>
        bool Invalidated { get; }
        /// <summary>Error that stopped the run, or null.</summary>
        ILogEntry Error { get; }
        /// <summary>Number of calls made.</summary>
        int CallCount { get; }
        /// <summary>Number of instances created.</summary>
        int InstanceCount { get; }
        /// <summary>The composition point method.</summary>
        IInterpretedMethod EntryMethod { get; }
        /// <summary>Instances that have no parent.</summary>
        IInstance[] WithoutParentInstances { get; }
        /// <summary>Every instance of the run.</summary>
        IInstance[] ExploredInstances { get; }
    }

    /// <summary>
    /// A composition point that the editor can run.
    /// </summary>
    public interface ICompositionPointHandler
    {
        /// <summary>Name of the composition point.</summary>
        string Name { get; }
        /// <summary>Runs the composition point.</summary>
        IExecutionData Execute();
        /// <summary>Raised when the composition point changes.</summary>
        event CompositionPointChange Change;
    }

    /// <summary>
    /// An entry of the log.
    /// </summary>
    public interface ILogEntry
    {
        /// <summary>Severity.</summary>
        LogLevels Level { get; }
        /// <summary>Message.</summary>
        string Message { get; }
        /// <summary>Details, or null.</summary>
        string Description { get; }
        /// <summary>Position in the code, or null.</summary>
        IPosition Position { get; }
    }

    /// <summary>
    /// Something that a result depends on.
    /// </summary>
    public interface IDependency
    {
        /// <summary>Whether the thing has not changed.</summary>
        bool IsValid { get; }
    }
}
