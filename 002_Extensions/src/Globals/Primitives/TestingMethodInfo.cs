/*
 * Holds method metadata as plain properties; TestingType.AddMethod fills Signature, ReturnType,
 * ParametersInfo, IsStatic and IsConstructor.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    internal class TestingMethodInfo : IMethodInfo
    {

        public Access Access
        {
            get;
            private set;
        }

        /// <summary>
        /// Set true by TestingType.AddMethod only when the signature equals the type's FullName.
        /// </summary>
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
