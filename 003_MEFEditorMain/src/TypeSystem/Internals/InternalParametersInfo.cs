/*
 * Builds the parameter list of a resolved method. Each raw parameter is copied into a Parameter
 * that keeps its name, default-value instructions and out, ref and params flags, but takes the
 * type string the resolved definition gives for that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.Main.TypeSystem.Primitives;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Internals
{
    internal class InternalParametersInfo : IParametersInfo
    {
        public InternalParametersInfo(ResolvedMethodDefinition resolvedDefinition)
        {
            IParameter[] rawParams = resolvedDefinition.WrappedMethod.Parameters;
            // A method whose parameter array is null is treated as having no parameters, so
            // Parameters becomes an empty array rather than null.
            if (rawParams == null)
                rawParams = new IParameter[0];
            List<IParameter> parameters = new List<IParameter>();

            for (int i = 0; i < rawParams.Length; i++)
            { // create specialized parameters
                // The type comes from the resolved definition by index, not from the raw
                // parameter, so position i must mean the same parameter in both
                // WrappedMethod.Parameters and GetResolvedParamType.
                string type = resolvedDefinition.GetResolvedParamType(i);
                parameters.Add(new Parameter(rawParams[i], type));
            }
            Parameters = parameters.ToArray();
        }

        public IParameter[] Parameters { get; private set; }
    }

    internal class Parameter : IParameter
    {
        

        public Parameter(IParameter baseParam, string type)
            : base()
        {
            Name = baseParam.Name;
            Type = type;
            DefaultValueInstructions = baseParam.DefaultValueInstructions;
            IsOutput = baseParam.IsOutput;
            IsRef = baseParam.IsRef;
            IsParam = baseParam.IsParam;
        }

        #region IParameter Members

        public string Name { get; private set; }

        public string Type { get; private set; }

        public IInvokeInfo DefaultValueInstructions { get; private set; }

        public bool IsOutput { get; private set; }

        public bool IsRef { get; private set; }

        public bool IsParam { get; private set; }

        #endregion

    }
}
