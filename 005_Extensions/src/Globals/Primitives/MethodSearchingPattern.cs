using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    class MethodSearchingPattern : IMethodSearchingPattern
    {
        List<IType> _args = new List<IType>();

        public MethodSearchingPattern(string signature)
        {
            Signature = signature;
        }

        /// <summary>
        /// The order of calls defines the argument order.
        /// </summary>
        public void AddArgument(IType type)
        {
            _args.Add(type);
        }

        public string ReturnType { get; set; }
        public string Signature { get; set; }
        public bool IsConstructor { get; set; }
        public bool IsStatic { get; set; }

        /// <summary>
        /// Returns a new array on every call, so changing it does not alter the pattern.
        /// </summary>
        public IType[] ArgumentTypes { get { return _args.ToArray(); } }

    }
}
