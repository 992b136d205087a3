/*
 * Wraps an invoke info with an initializer delegate, copying the wrapped object's dirty flag,
 * instructions, language and dependencies once at construction.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    class InitializedInvokeInfo : IInvokeInfo, IInitilizerProvider
    {
        NativeInstructions _initializer;

        public InitializedInvokeInfo(IInvokeInfo invoke, NativeInstructions initializer)
        {
            IsDirty      = invoke.IsDirty;
            Instructions = invoke.Instructions;
            Language     = invoke.Language;
            Dependencies = invoke.Dependencies;
            _initializer = initializer;
        }

        public bool IsDirty { get; private set; }

        public string Language { get; private set; }

        public object Instructions { get; private set; }

        public IDependency[] Dependencies { get; private set; }

        public bool Initialize(IExecInfo info)
        {
            // Success means the initializer returned non-null; the returned value itself is
            // discarded.
            return _initializer(info) != null;
        }
    }
}
