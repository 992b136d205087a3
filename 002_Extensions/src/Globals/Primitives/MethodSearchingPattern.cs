/*
 * Describes a method to look up: its signature, return type, whether it is a constructor or
 * static, and argument types in the order they are added.
 */
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    internal class MethodSearchingPattern : IMethodSearchingPattern
    {
        private List<IType> _args = new List<IType>();

        public MethodSearchingPattern(string signature)
        { 
            Signature = signature;
        }

        public void AddArgument(IType type)
        { 
            _args.Add(type);
        }

        public string ReturnType { get; set; }
        public string Signature { get; set; }
        public bool IsConstructor { get; set; }
        public bool IsStatic { get; set; }
        /// <summary>
        /// Each read builds a new array from the current arguments.
        /// </summary>
        public IType[] ArgumentTypes { get { return _args.ToArray();} }

    }
}
