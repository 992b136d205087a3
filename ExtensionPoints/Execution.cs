using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// An object of the interpreted program.
    /// </summary>
    public interface IInstance
    {
        /// <summary>Calls a method on this instance.</summary>
        IInstance CallMethod(IMethodInfo methodInfo, ICallInfo callInfo);
        /// <summary>Type that the instance was created as.</summary>
        IType CreationType { get; }
        /// <summary>Current (possibly cast) type of the instance.</summary>
        IType Type { get; }
        /// <summary>Editing hooks of the instance.</summary>
        IEditations Editations { get; }
        /// <summary>Data stored under the given name, or null.</summary>
        object GetData(string name);
        /// <summary>CLR value behind the instance, or null.</summary>
        object Value { get; }
        /// <summary>Identifier of the instance.</summary>
        string ID { get; }
        /// <summary>Suggests an identifier for the instance.</summary>
        void HintID(string id);
        /// <summary>Whether the instance is a component.</summary>
        bool IsComponent { get; }
        /// <summary>Whether the instance's state is unknown.</summary>
        bool IsDirty { get; }
        /// <summary>Marks the instance's state as unknown.</summary>
        void SetDirty();
        /// <summary>Whether the instance is the receiver of the composition point.</summary>
        bool IsStartingInstance { get; }
        /// <summary>Where the instance appeared while interpreting.</summary>
        IInterpretingInfo InterpretingInfo { get; }
        /// <summary>Whether a constructor has run on the instance.</summary>
        bool IsConstructed { get; }
    }

    /// <summary>
    /// Services that parsers get.
    /// </summary>
    public interface IParsingServices
    {
        /// <summary>Static context of the parsed method.</summary>
        IContext Context { get; }
        /// <summary>Creator of instances.</summary>
        IInstanceCreator InstanceCreator { get; }
        /// <summary>A dependency on the given object.</summary>
        IDependency GetDependency(DependencyType type, object dependencyObject);
    }

    /// <summary>
    /// Context of one call of a method. Every implementation is also an <see cref="IParsingServices"/>.
    /// </summary>
    public interface IExecInfo
    {
        /// <summary>Receiver of the call.</summary>
        IInstance This { get; }
        /// <summary>Arguments of the call.</summary>
        ICallInfo CallInfo { get; }
        /// <summary>Creator of instances.</summary>
        IInstanceCreator InstanceCreator { get; }
        /// <summary>Static context of the called method.</summary>
        IContext Context { get; }
        /// <summary>Recorder of the analysis, or null.</summary>
        IAnalyzing Analyzing { get; }
        /// <summary>Environment of the interpreted program.</summary>
        IEnvironmentInfo EnvironmentInfo { get; }
        /// <summary>Data of <see cref="This"/> stored under the given name, or null.</summary>
        object GetData(string name);
        /// <summary>Stores data of <see cref="This"/> under the given name.</summary>
        void SetData(string name, object data);
        /// <summary>Adds dependencies of the running composition.</summary>
        void AddDependencies(params IDependency[] dependencies);
        /// <summary>Makes the running composition depend on the content of a folder.</summary>
        void SetFolderDependency(string folderPath);
        /// <summary>Records a variable declared by the running method.</summary>
        void AddDeclaredVariable(string variable);
    }

    /// <summary>
    /// Arguments of a call.
    /// </summary>
    public interface ICallInfo
    {
        /// <summary>Arguments, by parameter position.</summary>
        IArgumentInfo[] Arguments { get; }
        /// <summary>Editations of the call, or null when the call can't be edited.</summary>
        ICallEditations CallEditations { get; }
        /// <summary>Context of the calling method.</summary>
        IContext CallingMethodContext { get; }
    }

    /// <summary>
    /// An argument of a call.
    /// </summary>
    public interface IArgumentInfo
    {
        /// <summary>Value of the argument.</summary>
        IInstance Instance { get; }
    }

    /// <summary>
    /// Creates instances of the interpreted program.
    /// </summary>
    public interface IInstanceCreator
    {
        /// <summary>The null instance.</summary>
        IInstance Null { get; }
        /// <summary>The void instance.</summary>
        IInstance Void { get; }
        /// <summary>Creates an instance of the type.</summary>
        IInstance CreateInstance(IType type);
        /// <summary>Creates an instance of the named type, or null if it is unknown.</summary>
        IInstance CreateInstance(string typeName);
        /// <summary>Creates an instance of the named type loaded with a CLR value, or null.</summary>
        IInstance CreateInstance(string typeName, object data);
        /// <summary>The shared (static) receiver of the type.</summary>
        IInstance GetSharedInstance(IType type);
        /// <summary>Loads the assembly at the given path.</summary>
        IAssembly GetAssembly(string assemblyPath);
        /// <summary>Creates an instance and runs the given constructor on it.</summary>
        IInstance ConstructInstance(IType type, IMethodInfo constructorInfo, ICallInfo callInfo);
    }

    /// <summary>
    /// Static context of a method.
    /// </summary>
    public interface IContext
    {
        /// <summary>Type that contains the method.</summary>
        IType ContextType { get; }
        /// <summary>Language of the method.</summary>
        ILanguageDefinition Language { get; }
        /// <summary>Finds a type by a name as written in the method; null if not found.</summary>
        IType FindType(string typeName);
        /// <summary>Best overload in the type for the pattern, or null.</summary>
        IMethodInfo GetMethod(IType type, IMethodSearchingPattern pattern);
        /// <summary>Shortest name of the type usable in the method.</summary>
        string GetFriendlyTypeName(IType type);
        /// <summary>Variables declared by the method.</summary>
        string[] DeclaredVariables { get; }
        /// <summary>Implementation of the called method.</summary>
        IMethod CalledMethodImplementation { get; }
    }

    /// <summary>
    /// Records what the interpreter does, for highlighting and editing.
    /// </summary>
    public interface IAnalyzing
    {
        /// <summary>The running method.</summary>
        IMethod ExecutedMethod { get; }
        /// <summary>Analysis of the running method.</summary>
        IInterpretedMethod InterpretedMethod { get; }
        /// <summary>The line that runs.</summary>
        IInterpretedLine CurrentLine { get; }
        /// <summary>Sets the line that runs.</summary>
        void SetLine(IPosition start, IPosition end);
        /// <summary>Opens a block.</summary>
        void PushBlock(IPosition start, IPosition end);
        /// <summary>Closes the innermost block.</summary>
        void PopBlock();
        /// <summary>Starts the scope of a variable holding the instance.</summary>
        void BeginScope(IInstance instance, string variableName);
        /// <summary>Ends the scope of a variable.</summary>
        void EndScope(string variableName);
        /// <summary>Records an instance that the current line affects.</summary>
        void AffectedInstance(IInstance instance, IRemoveProvider removeProvider);
        /// <summary>Records a border of the current line.</summary>
        void AddBorder(object border);
    }

    /// <summary>
    /// Interprets instructions of some languages.
    /// </summary>
    public interface IInterpreter
    {
        /// <summary>Keys of the languages it interprets.</summary>
        string[] Languages { get; }
        /// <summary>Runs a method.</summary>
        IInstance InterpretMethod(IInvokeInfo invokeInfo, IExecInfo execInfo);
        /// <summary>Runs inline instructions.</summary>
        IInstance InterpretInline(IInvokeInfo invokeInfo, IExecInfo execInfo);
    }

    /// <summary>
    /// Turns instructions of some languages into instructions of another.
    /// </summary>
    public interface IParser
    {
        /// <summary>Keys of the languages it parses.</summary>
        string[] Languages { get; }
        /// <summary>Parses a method.</summary>
        IInvokeInfo ParseMethod(IParsingServices services, IInvokeInfo invokeInfo);
        /// <summary>Parses inline instructions.</summary>
        IInvokeInfo ParseInline(IParsingServices services, IInvokeInfo invokeInfo);
    }

    /// <summary>
    /// Instructions that must be initialized before they are parsed.
    /// </summary>
    public interface IInitilizerProvider
    {
        /// <summary>Initializes the instructions; false when it fails.</summary>
        bool Initialize(IExecInfo info);
    }

    /// <summary>
    /// Content of an array.
    /// </summary>
    public interface IArrayDefinition
    {
        /// <summary>Length of each dimension.</summary>
        int[] DimensionLengths { get; }
        /// <summary>Item at the index.</summary>
        IInstance GetItem(int[] index);
        /// <summary>Sets the item at the index.</summary>
        void SetItem(IInstance value, int[] index);
    }
}
