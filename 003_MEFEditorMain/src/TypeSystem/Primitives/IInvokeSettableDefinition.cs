/*
 * Marks a definition whose IInvokeInfo can be both read and replaced.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    internal interface IInvokeSettableDefinition
    {
        IInvokeInfo InvokeInfo { get; set; }
    }
}
