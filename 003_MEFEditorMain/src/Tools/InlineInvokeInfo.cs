using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    /// <summary>
    /// Instructions interpreted inline, outside any method, such as an attribute from the code model
    /// or from a compiled assembly.
    /// </summary>
    internal class InlineInvokeInfo : IInvokeInfo
    {
        public InlineInvokeInfo(object instructions, string language)
        {
            Instructions = instructions;
            Language = language;
        }

        public string Language { get; private set; }
        public object Instructions { get; private set; }
        public IDependency[] Dependencies { get { return null; } }
        public bool IsDirty { get { return false; } }
    }
}
