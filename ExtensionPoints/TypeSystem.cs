using System;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// A type of the interpreted program.
    /// </summary>
    public interface IType
    {
        /// <summary>Full name with generic arguments, e.g. <c>System.Collections.Generic.List&lt;System.Int32&gt;</c>.</summary>
        string FullName { get; }
        /// <summary>Language alias of the type (<c>int</c>, <c>string</c>), or null.</summary>
        string Alias { get; }
        /// <summary>Assembly that defines the type.</summary>
        IAssembly Assembly { get; }
        /// <summary>Accessibility of the type.</summary>
        Access Access { get; }
        /// <summary>Component information, or null when the type takes no part in composition.</summary>
        IComponentInfo ComponentInfo { get; }
        /// <summary>Constructors of the type.</summary>
        IMethodInfo[] Constructors { get; }
        /// <summary>Methods of the type.</summary>
        IMethodInfo[] Methods { get; }
        /// <summary>Overloads of the method with the given name; an empty array if there are none.</summary>
        IMethodInfo[] GetOverloads(string signature);
        /// <summary>Implementation of the given declaration in this type, or null.</summary>
        IMethod GetMethod(IMethodInfo methodInfo);
        /// <summary>Determines whether this type is, or derives from, the named type.</summary>
        bool Is(string fullname);
        /// <summary>Inheritance distance to the given ancestor; 0 for itself, <see cref="int.MaxValue"/> for no ancestor.</summary>
        int Metric(string parentType);
        /// <summary>Visits the type and its ancestors, nearest first, until the visitor returns true.</summary>
        /// <returns>True when the visitor returned true.</returns>
        bool ForEachBaseType(Predicate<string> visitor);
        /// <summary>Value of the named generic parameter, or null.</summary>
        string Generic(string name);
        /// <summary>Generic argument at the given position, or null.</summary>
        string Generic(int position);
    }

    /// <summary>
    /// An assembly of the interpreted program.
    /// </summary>
    public interface IAssembly
    {
        /// <summary>Name of the assembly.</summary>
        string Name { get; }
        /// <summary>Referenced assemblies, or null.</summary>
        IAssembly[] References { get; }
        /// <summary>Component types of the assembly, or null.</summary>
        IType[] Components { get; }
        /// <summary>Dependencies of the assembly, or null.</summary>
        IDependency[] Dependencies { get; }
        /// <summary>Finds a type here, in the references or in the runtime; null if not found.</summary>
        IType FindType(string fullName);
        /// <summary>Finds a type in this assembly only; null if not found.</summary>
        IType NonRecursiveFindType(string fullName);
        /// <summary>Raw name (with generic parameter names) of the definition with the given signature.</summary>
        string GetRawname(string signature);
        /// <summary>Raw name of the definition with the given signature, searching this assembly only.</summary>
        string NonRecursiveGetRawname(string signature);
    }

    /// <summary>
    /// Definition of a type, from which the type system builds its types.
    /// </summary>
    public interface ITypeDefinition
    {
        /// <summary>Full name with generic parameter names, e.g. <c>System.Array&lt;Type,Rank&gt;</c>.</summary>
        string RawName { get; }
        /// <summary>Language alias, or null.</summary>
        string Alias { get; }
        /// <summary>Dependencies that invalidate the definition, or null.</summary>
        IDependency[] Dependencies { get; }
        /// <summary>Methods of the type; never null.</summary>
        IMethodDefinition[] MethodDefinitions { get; }
        /// <summary>Fields of the type, or null.</summary>
        IMemberDefinition[] Members { get; }
        /// <summary>Base type and interfaces, or null.</summary>
        string[] BaseTypes { get; }
        /// <summary>Prepares the definition once its type is built.</summary>
        /// <returns>False when the type can't be used.</returns>
        bool PreloadRoutines(ITypeLoadingConnector connector, IAssembly runtime);
        /// <summary>Loads a CLR value into <c>info.This</c>.</summary>
        void DirectLoad(IExecInfo info, object data);
        /// <summary>Determines whether <see cref="DirectLoad"/> can load the given value.</summary>
        bool CanLoadFrom(object data);
    }

    /// <summary>
    /// A field of a type definition.
    /// </summary>
    public interface IMemberDefinition
    {
        /// <summary>Name of the field.</summary>
        string Name { get; }
        /// <summary>Raw type name of the field.</summary>
        string Type { get; }
        /// <summary>Whether the field is static.</summary>
        bool IsShared { get; }
    }

    /// <summary>
    /// Declaration of a method, as its callers see it.
    /// </summary>
    public interface IMethodInfo
    {
        /// <summary>Accessibility of the method.</summary>
        Access Access { get; }
        /// <summary>Name of the method (the type's simple name for constructors).</summary>
        string Signature { get; }
        /// <summary>Parameters of the method.</summary>
        IParametersInfo ParametersInfo { get; }
        /// <summary>Full name of the return type; <c>System.Void</c> for void.</summary>
        string ReturnType { get; }
        /// <summary>Whether calls dispatch on the creation type.</summary>
        bool IsVirtual { get; }
        /// <summary>Whether the method is a constructor.</summary>
        bool IsConstructor { get; }
        /// <summary>Whether the method is static.</summary>
        bool IsStatic { get; }
    }

    /// <summary>
    /// Parameters of a method.
    /// </summary>
    public interface IParametersInfo
    {
        /// <summary>The parameters, in order; never null.</summary>
        IParameter[] Parameters { get; }
    }

    /// <summary>
    /// A parameter of a method.
    /// </summary>
    public interface IParameter
    {
        /// <summary>Name of the parameter.</summary>
        string Name { get; }
        /// <summary>Type name of the parameter.</summary>
        string Type { get; }
        /// <summary>Instructions giving the default value, or null.</summary>
        IInvokeInfo DefaultValueInstructions { get; }
        /// <summary>Whether it is an out parameter.</summary>
        bool IsOutput { get; }
        /// <summary>Whether it is a ref parameter.</summary>
        bool IsRef { get; }
        /// <summary>Whether it is a params parameter.</summary>
        bool IsParam { get; }
    }

    /// <summary>
    /// Implementation of a method in a type.
    /// </summary>
    public interface IMethod
    {
        /// <summary>Declaration of the method.</summary>
        IMethodInfo MethodInfo { get; }
        /// <summary>Instructions of the method.</summary>
        IInvokeInfo InvokeInfo { get; }
        /// <summary>Type that contains the method.</summary>
        IType ContainingType { get; }
        /// <summary>Parameters of the method.</summary>
        IParametersInfo ParametersInfo { get; }
    }

    /// <summary>
    /// A method as a type definition provides it.
    /// </summary>
    public interface IMethodDefinition
    {
        /// <summary>Name of the method.</summary>
        string RawName { get; }
        /// <summary>Raw name of the return type.</summary>
        string ReturnType { get; }
        /// <summary>Whether the method is static.</summary>
        bool IsStatic { get; }
        /// <summary>Whether the method is virtual.</summary>
        bool IsVirtual { get; }
        /// <summary>Whether the method is a constructor.</summary>
        bool IsConstructor { get; }
        /// <summary>Parameters of the method, or null for none.</summary>
        IParameter[] Parameters { get; }
        /// <summary>Instructions of the method; null for an abstract method.</summary>
        IInvokeInfo InvokeInfo { get; }
        /// <summary>Accessibility of the method.</summary>
        Access Access { get; }
    }

    /// <summary>
    /// Instructions of a method, with the key of the language they are written in.
    /// </summary>
    public interface IInvokeInfo
    {
        /// <summary>Key of the parser or interpreter that handles <see cref="Instructions"/>.</summary>
        string Language { get; }
        /// <summary>The instructions.</summary>
        object Instructions { get; }
        /// <summary>Dependencies of the instructions, or null.</summary>
        IDependency[] Dependencies { get; }
        /// <summary>Whether the instructions can't be interpreted.</summary>
        bool IsDirty { get; }
    }

    /// <summary>
    /// What a searched method must look like.
    /// </summary>
    public interface IMethodSearchingPattern
    {
        /// <summary>Name of the method.</summary>
        string Signature { get; }
        /// <summary>Required return type, or null for any.</summary>
        string ReturnType { get; }
        /// <summary>Whether a constructor is searched.</summary>
        bool IsConstructor { get; }
        /// <summary>Whether a static method is searched.</summary>
        bool IsStatic { get; }
        /// <summary>Types of the arguments; a null item matches any parameter.</summary>
        IType[] ArgumentTypes { get; }
    }

    /// <summary>
    /// What a type definition gets while its type is loaded.
    /// </summary>
    public interface ITypeLoadingConnector
    {
        /// <summary>The type that is loaded.</summary>
        IType LoadedType { get; }
        /// <summary>Environment of the interpreted program.</summary>
        IEnvironmentInfo EnvironmentInfo { get; }
        /// <summary>Creator of instances.</summary>
        IInstanceCreator InstanceCreator { get; }
        /// <summary>Adds a main-menu entry that creates an instance of the loaded type.</summary>
        /// <param name="entryDescription">Text of the entry.</param>
        /// <param name="argsCreator">Creator of the constructor arguments, or null for none.</param>
        void AddStaticEditation(string entryDescription, ArgsCreator argsCreator);
        /// <summary>Writes a message to the log.</summary>
        void Log(LogLevels level, string message, string description = null);
    }

    /// <summary>
    /// Environment of the interpreted program.
    /// </summary>
    public interface IEnvironmentInfo
    {
        /// <summary>Output path of the program, the base of relative paths.</summary>
        string CodeBase { get; }
    }
}
