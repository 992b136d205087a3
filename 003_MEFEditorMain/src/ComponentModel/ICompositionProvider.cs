/*
 * Exposes a composition point storage and an importing constructor storage, both read-only.
 */
namespace MEFEditor.Main.ComponentModel
{
    internal interface ICompositionProvider
    {
        CompPointStorage CompositionPoint { get; }
        ImportingCtorStorage ImportingCtor { get; }
    }
}
