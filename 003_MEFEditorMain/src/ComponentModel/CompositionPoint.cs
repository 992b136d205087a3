/*
 * Holds the entry method, its argument instances and the explicit flag of one composition point.
 * All three are set once by the constructor and are then exposed read-only through the
 * ICompositionPoint members.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.ComponentModel
{
    /// <summary>
    /// container for ComponentModel entry data
    /// it contains method info, its arguments and isExplicit flag
    /// </summary>
    class CompositionPoint : ICompositionPoint
    {
        #region ICompositionPoint Members

        IInstance[] arguments;
        public IInstance[] Arguments
        {
            get { return this.arguments; }
            private set { this.arguments = value; }
        }

        IMethodInfo entryMethod;
        public IMethodInfo EntryMethod
        {
            get { return this.entryMethod; }
            private set { this.entryMethod = value; }
        }

        bool isExplicit;
        public bool IsExplicit
        {
            get { return this.isExplicit; }
            private set { this.isExplicit = value; }
        }
        #endregion

        /// <summary>
        /// The arguments array is stored as given, without a copy or a null check, so later changes
        /// to that array by the caller show through Arguments.
        /// </summary>
        public CompositionPoint(IMethodInfo entryMethod, IInstance[] arguments, bool isExplicit)
        {
            this.EntryMethod = entryMethod;
            this.Arguments = arguments;
            this.IsExplicit = isExplicit;
        }
    }
}
