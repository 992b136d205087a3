using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Instructions of a native method: a <see cref="NativeInstructions"/> routine with the
    /// declared return and parameter types. The native method interpreter runs them.
    /// </summary>
    public class NativeInvokeInfo : IInvokeInfo
    {
        /// <summary>
        /// Key of the native method interpreter.
        /// </summary>
        private const string NativeLanguage = "native_method";

        private readonly NativeInstructions _routine;
        private readonly NativeParameter[] _parameters;

        /// <summary>
        /// Creates the instructions.
        /// </summary>
        /// <param name="routine">Body of the method.</param>
        /// <param name="returnType">Return type (full name, alias or generic parameter name).</param>
        /// <param name="parameterTypes">Types of the parameters, in order.</param>
        public NativeInvokeInfo(NativeInstructions routine, string returnType, params string[] parameterTypes)
        {
            _routine = routine;
            ReturnType = returnType;
            if (parameterTypes == null)
                parameterTypes = new string[0];
            _parameters = new NativeParameter[parameterTypes.Length];
            for (int i = 0; i < parameterTypes.Length; ++i)
                _parameters[i] = new NativeParameter("p" + i, parameterTypes[i]);
        }

        /// <summary>Return type of the method.</summary>
        public string ReturnType { get; private set; }

        /// <summary>Parameters of the method.</summary>
        public IParameter[] Parameters
        {
            get { return (IParameter[])_parameters.Clone(); }
        }

        /// <summary>Whether the method is a constructor.</summary>
        public bool IsConstructor { get; set; }

        /// <summary>Whether the method is static.</summary>
        public bool IsStatic { get; set; }

        /// <summary>
        /// Makes the last parameter a params parameter: it takes any number of arguments of its type.
        /// </summary>
        public void SetParametric()
        {
            if (_parameters.Length > 0)
                _parameters[_parameters.Length - 1].IsParam = true;
        }

        /// <summary>Key of the native method interpreter.</summary>
        public string Language
        {
            get { return NativeLanguage; }
        }

        /// <summary>The <see cref="NativeInstructions"/> routine.</summary>
        public object Instructions
        {
            get { return _routine; }
        }

        /// <summary>Native methods depend on nothing.</summary>
        public IDependency[] Dependencies
        {
            get { return new IDependency[0]; }
        }

        /// <summary>Native methods can always run.</summary>
        public bool IsDirty
        {
            get { return false; }
        }

        /// <summary>
        /// Parameter of a native method.
        /// </summary>
        private class NativeParameter : IParameter
        {
            public NativeParameter(string name, string type)
            {
                Name = name;
                Type = type;
            }

            public string Name { get; private set; }
            public string Type { get; private set; }
            public IInvokeInfo DefaultValueInstructions { get { return null; } }
            public bool IsOutput { get { return false; } }
            public bool IsRef { get { return false; } }
            public bool IsParam { get; set; }
        }
    }
}
