/*
 * Carries a Mono.Cecil method or parameter definition as instructions, under the fixed language
 * name "MSIL".
 */
namespace MEFEditor.Main.TypeSystem.MSIL
{
    using MEFEditor.Main.CacheSystem;

    internal class MSILInvokeInfo : ExtensionPoints.IInvokeInfo
    {
        bool _dirty;
        public bool IsDirty
        {
            get { return _dirty; }
            private set { _dirty = value; }
        }

        public string Language
        {
            get { return "MSIL"; }
        }

        object _instructions;
        public object Instructions
        {
            get { return _instructions; }
            private set { _instructions = value; }
        }

        /// <summary>
        /// An empty info: marked dirty, with no instructions and no dependencies.
        /// </summary>
        public MSILInvokeInfo()
        {
            IsDirty = true;
            Instructions = null;
            Dependencies = null;
        }

        /// <summary>
        /// IsDirty stays false and Dependencies stays null; Instructions holds the definition as
        /// object, so readers must cast it.
        /// </summary>
        public MSILInvokeInfo(Mono.Cecil.MethodDefinition methodDef)
        {
            Instructions = methodDef;
        }
        public MSILInvokeInfo(Mono.Cecil.ParameterDefinition paramDef)
        {
            Instructions = paramDef;
        }

        public ExtensionPoints.IDependency[] Dependencies
        {
            get;
            private set;
        }
    }
}
