using MEFEditor.Main.Tools;
using MEFEditor.Main.TypeSystem.UsrDefinitions;
using MEFEditor.ExtensionPoints;
using EnvDTE;
using EnvDTE80;

namespace MEFEditor.Main.TypeSystem.Internals
{
    /// <summary>
    /// Defines the parameter of the method.
    /// </summary>
    internal class InternalParameter : IParameter
    {
        /// <summary>Initializes a new instance of the InternalParameter class. </summary>
        /// <param name="parameter"> The parameter.</param>
        public InternalParameter(CodeParameter parameter)
        {
            Name = parameter.Name;
            // Only CodeParameter2 exposes the parameter kind and default value. Otherwise the
            // flags stay false and there are no default-value instructions.
            if (parameter is CodeParameter2)
            {
                CodeParameter2 cp2 = parameter as CodeParameter2;
                // ParameterKind is a flag set, so each modifier is tested on its own and not by
                // equality.
                IsParam = cp2.ParameterKind.HasFlag(vsCMParameterKind.vsCMParameterKindParamArray);
                IsOutput = cp2.ParameterKind.HasFlag(vsCMParameterKind.vsCMParameterKindOut);
                IsRef = cp2.ParameterKind.HasFlag(vsCMParameterKind.vsCMParameterKindRef);
                if (cp2.DefaultValue != null)
                    DefaultValueInstructions = new UsrInvokeInfo(cp2 as CodeElement);
            }
            // The type is resolved for every parameter. If it fails, the constructor throws
            // instead of leaving Type null.
            string type = (parameter as CodeElement).ResolveType();
            if (type == null)
                throw new UnresolvedTypeException("Cannot resolve type in parameter " + Name);
            Type = type;
        }
        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value> The name.</value>
        public string Name { get; private set; }
        /// <summary>
        /// Fully resolved name of parameter type.
        /// </summary>
        /// <value>The full name</value>
        public string Type { get; private set; }
        /// <summary>Gets a value indicating whether the parameter is an output parameter. </summary>
        /// <value> True if this parameter object is out, false if not.</value>
        public bool IsOutput { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the parameter is passed by reference.
        /// </summary>
        /// <value>True if this parameter object is reference, false if not.</value>
        public bool IsRef { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the parameter is params bloc.
        /// </summary>
        /// <value>True if this parameter object is parameter, false if not. </value>
        public bool IsParam { get; private set; }
        /// <summary>
        /// Gets the default value instructions.
        /// </summary>
        /// <value>The default value instructions.</value>
        public IInvokeInfo DefaultValueInstructions { get; private set; }
    }
}
