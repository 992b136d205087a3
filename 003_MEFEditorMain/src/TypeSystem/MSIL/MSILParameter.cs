using System;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel;
using Mono.Cecil.Cil;
using Mono.Cecil;

namespace MEFEditor.Main.TypeSystem.MSIL
{
    /// <summary>
    /// parameter of MSIL method
    /// implements IParameter
    /// contains Type and Name strings
    /// <see cref="IParameter"/>
    /// </summary>
    class MSILParameter : IParameter
    {


        string name;
        /// <summary>
        /// parameter name
        /// <see cref="IParameter.Name"/>
        /// </summary>
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        string type;
        /// <summary>
        /// parameter type full name
        /// <see cref="IParameter.Type"/>
        /// </summary>
        public string Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;
            }
        }


        IInvokeInfo defaultValueInstructions;
        public IInvokeInfo DefaultValueInstructions
        {
            get { return this.defaultValueInstructions; }
            private set { this.defaultValueInstructions = value; }
        }

        bool isOutput;
        public bool IsOutput
        {
            get
            {
                return this.isOutput;
            }
            private set { this.isOutput = value; }
        }

        bool isRef;
        public bool IsRef
        {
            get
            {
                return this.isRef;
            }
            private set
            {
                this.isRef = value;
            }
        }

        bool isParam;
        public bool IsParam
        {
            get
            {
                return this.isParam;
            }
            private set
            {
                this.isParam = value;
            }
        }

        /// <summary>
        /// Array-typed parameters are treated as params arrays, so any array parameter, even one
        /// without params, gets the System.Array form.
        /// </summary>
        public MSILParameter(ParameterDefinition paramDef)
        {
            this.Name = paramDef.Name;
            this.Type = MSILTypeDefinition.GetRawname(paramDef.ParameterType);

            IsOutput = paramDef.IsOut;
            IsParam = paramDef.ParameterType.IsArray;

            if (IsParam)
            {
                // Wraps the element type, so "System.Int32[]" becomes "System.Array<System.Int32>"
                // and a jagged "int[][]" becomes "System.Array<System.Int32[]>".
                this.Type = MSILTypeDefinition.GetRawname(((ArrayType)paramDef.ParameterType).ElementType);
                this.Type = string.Format("System.Array<{0}>", Type);
            }

            // Default value instructions exist only for optional parameters and stay null
            // otherwise.
            if (paramDef.IsOptional)
                this.DefaultValueInstructions = new MSILInvokeInfo(paramDef);

            // A ref parameter is passed by reference without the out flag.
            IsRef = paramDef.ParameterType.IsByReference && !paramDef.IsOut;
        }
    }
}
