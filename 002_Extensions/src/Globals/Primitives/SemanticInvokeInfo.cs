/*
 * Packages either a code method or a value provider as invoke instructions tagged with the
 * language "SemanticTree_v1.0".
 */
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    class SemanticInvokeInfo : IInvokeInfo
    {
        public SemanticInvokeInfo(ICodeMethod method)
        {
            Instructions = method;
        }
        public SemanticInvokeInfo(ICodeValueProvider provider)
        {
            Instructions = provider;
        }

        public string Language
        {
            get { return "SemanticTree_v1.0"; }
        }
        public object Instructions { get; private set; }
        /// <summary>
        /// Dependencies are reported as null rather than an empty array, and IsDirty is always
        /// false.
        /// </summary>
        public IDependency[] Dependencies
        {
            get { return null; }
        }
        public bool IsDirty
        {
            get { return false; }
        }
    }
}
