using MEFEditor.Main.Tools;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary>
    /// This class helps to handle certain limits regarding Cecil, the assembly loading framework.
    /// 
    /// Cecil doesn't resolve TypeReferences in methods to TypeDefinitions imported from other modules.
    /// This class stores method references and resolves the references on it's own (for the simple case, 
    /// that either return- or paramtype, comes from an imported module)
    /// </summary>
    internal class ResolvedMethodDefinition
    {
        public readonly string ReturnType;
        public readonly IMethodDefinition WrappedMethod;

        private string[] ResolvedParamTypes;

        /// <summary>
        /// Parameter types are translated once, in the order of definition.Parameters. When
        /// Parameters is null, the array is empty.
        /// </summary>
        public ResolvedMethodDefinition(IMethodDefinition definition, TypeSystemInfo typeInfo)
        {
            WrappedMethod = definition;
            ReturnType = typeInfo.ConvertTypeName(definition.ReturnType);
            var resolvedParams = new List<string>();
            if (definition.Parameters != null) foreach (IParameter p in definition.Parameters)
                resolvedParams.Add(typeInfo.ConvertTypeName(p.Type));
            ResolvedParamTypes = resolvedParams.ToArray();
        }

        /// <summary>
        /// The index follows the order of definition.Parameters. An index outside the array throws.
        /// </summary>
        public string GetResolvedParamType(int index)
        {
            return ResolvedParamTypes[index];
        }

        /// <summary>
        /// Returns the first definition whose return type, virtual/static/constructor flags and
        /// translated parameters all agree with the declaration, or null when none does. When
        /// several agree, the order of definitions decides.
        /// </summary>
        public static ResolvedMethodDefinition GetDeclarationMatch(IMethodInfo declaration, IEnumerable<ResolvedMethodDefinition> definitions)
        {
            IMethodInfo declInfo = declaration;
            foreach (ResolvedMethodDefinition resolved in definitions)
            {
                IMethodDefinition definition = resolved.WrappedMethod;
                if (resolved.ReturnType != declInfo.ReturnType ||
                    definition.IsVirtual != declInfo.IsVirtual ||
                    definition.IsStatic != declInfo.IsStatic ||
                    definition.IsConstructor != declInfo.IsConstructor ||
                    !MethodTools.NonResolvedParametersMatch(
                        definition.Parameters, 
                        declaration.ParametersInfo.Parameters,
                        resolved.ResolvedParamTypes
                        )
                    )
                    continue;

                return resolved;
            }
            return null;
        }
    }
}
