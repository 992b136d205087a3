/*
 * Holds the composition-point and importing-constructor storage for one component.
 */
namespace MEFEditor.Main.ComponentModel
{
    internal class CompositionProvider : ICompositionProvider
    {
        public CompPointStorage CompositionPoint { get; set; }
        public ImportingCtorStorage ImportingCtor { get; set; }
    }
}
