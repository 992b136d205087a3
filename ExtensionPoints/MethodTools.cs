using System.Collections.Generic;
using System.Linq;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Matching of methods against arguments and declarations.
    /// </summary>
    public static class MethodTools
    {
        /// <summary>
        /// The overload of the type that fits the pattern best, or null when none fits. Constructor
        /// patterns search the constructors whatever their signature.
        /// </summary>
        public static IMethodInfo GetOverloadMatch(IType type, IMethodSearchingPattern pattern)
        {
            if (type == null || pattern == null)
                return null;
            IEnumerable<IMethodInfo> candidates = pattern.IsConstructor ? type.Constructors : type.GetOverloads(pattern.Signature);
            if (candidates == null)
                return null;

            IMethodInfo best = null;
            int bestRating = int.MaxValue;
            foreach (IMethodInfo candidate in candidates)
            {
                if (candidate.IsConstructor != pattern.IsConstructor || candidate.IsStatic != pattern.IsStatic)
                    continue;
                if (pattern.ReturnType != null && candidate.ReturnType != pattern.ReturnType)
                    continue;
                int rating = rate(candidate.ParametersInfo.Parameters, pattern.ArgumentTypes);
                if (rating < bestRating)
                {
                    bestRating = rating;
                    best = candidate;
                }
            }
            return best;
        }

        /// <summary>
        /// How well the arguments fit the method's parameters: the sum of the inheritance distances
        /// from each argument's type to its parameter's type. Lower is better;
        /// <see cref="int.MaxValue"/> means the method can't take the arguments.
        /// </summary>
        public static int Match(this IMethodInfo method, IEnumerable<IInstance> arguments)
        {
            var types = arguments.Select(argument => argument == null ? null : argument.Type).ToArray();
            return rate(method.ParametersInfo.Parameters, types);
        }

        /// <summary>
        /// The first overload with the declaration's return type, flags and parameter types, or null.
        /// </summary>
        public static IMethodInfo GetDeclarationMatch(IMethodInfo declaration, IMethodInfo[] overloads)
        {
            if (overloads == null)
                return null;
            IParameter[] declared = declaration.ParametersInfo.Parameters;
            foreach (IMethodInfo overload in overloads)
            {
                if (overload.ReturnType != declaration.ReturnType ||
                    overload.IsVirtual != declaration.IsVirtual ||
                    overload.IsStatic != declaration.IsStatic ||
                    overload.IsConstructor != declaration.IsConstructor)
                    continue;
                IParameter[] parameters = overload.ParametersInfo.Parameters;
                var types = parameters.Select(parameter => parameter.Type).ToArray();
                if (NonResolvedParametersMatch(parameters, declared, types))
                    return overload;
            }
            return null;
        }

        /// <summary>
        /// Determines whether the definition's parameters, whose types resolve to
        /// <paramref name="resolvedParameterTypes"/>, are the declaration's parameters.
        /// </summary>
        /// <param name="definitionParameters">Parameters of the definition, or null for none.</param>
        /// <param name="declarationParameters">Parameters of the declaration.</param>
        /// <param name="resolvedParameterTypes">Resolved types of the definition's parameters, in order.</param>
        public static bool NonResolvedParametersMatch(IParameter[] definitionParameters, IParameter[] declarationParameters, string[] resolvedParameterTypes)
        {
            int count = definitionParameters == null ? 0 : definitionParameters.Length;
            if (count != declarationParameters.Length)
                return false;
            for (int i = 0; i < count; ++i)
                if (resolvedParameterTypes[i] != declarationParameters[i].Type)
                    return false;
            return true;
        }

        /// <summary>
        /// Rating of argument types against parameters, see <see cref="Match"/>. A null type (an
        /// unknown argument) fits any parameter. A params parameter takes any number of arguments
        /// of its type.
        /// </summary>
        private static int rate(IParameter[] parameters, IList<IType> argumentTypes)
        {
            int paramCount = parameters.Length;
            bool isParametric = paramCount > 0 && parameters[paramCount - 1].IsParam;
            int requiredCount = isParametric ? paramCount - 1 : paramCount;
            if (argumentTypes.Count < requiredCount || (!isParametric && argumentTypes.Count > paramCount))
                return int.MaxValue;

            long rating = 0;
            for (int i = 0; i < argumentTypes.Count; ++i)
            {
                IType argumentType = argumentTypes[i];
                if (argumentType == null)
                    continue;
                int distance = argumentType.Metric(parameters[i < paramCount ? i : paramCount - 1].Type);
                if (distance == int.MaxValue)
                    return int.MaxValue;
                rating += distance;
            }
            return rating < int.MaxValue ? (int)rating : int.MaxValue - 1;
        }
    }
}
