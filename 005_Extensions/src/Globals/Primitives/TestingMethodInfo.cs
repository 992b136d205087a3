using MEFEditor.ExtensionPoints;
using Mono.Cecil;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Plain data holder filled by TestingType.AddMethod. Access has a private setter and is never
    /// assigned, so it keeps its default value.
    /// </summary>
    class TestingMethodInfo : IMethodInfo
    {



        public Access Access
        {
            get;
            private set;
        }

        public bool IsConstructor
        {
            get;
            set;
        }

        public bool IsStatic
        {
            get;
            set;
        }

        public bool IsVirtual
        {
            get;
            set;
        }


        public IParametersInfo ParametersInfo
        {
            get;
            set;
        }

        public string ReturnType
        {
            get;
            set;
        }

        public string Signature
        {
            get;
            set;
        }
    }
}
