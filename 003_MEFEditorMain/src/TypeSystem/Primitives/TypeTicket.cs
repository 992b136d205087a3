using System;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary> Represent delayed initialization of type </summary>
    internal class TypeTicket
    {
        #region SECTION: Public

        /// <summary> Create new ticket. Should be created by type loader, not user code </summary>
        /// <param name="rawName">raw name of the type on which is loader hooked</param>
        /// <param name="loader">the loader instance</param>
        public TypeTicket(string rawName, TypeLoader loader)
        {
            if (loader == null) throw new ArgumentNullException("loader cannot be null");
            if (rawName == null) throw new ArgumentNullException("rawName cannot be null");

            _loader = loader;
            Rawname = rawName;
        }

        /// <summary> Raw name of the type which will be used after the calling of UseTicket() method </summary>
        public string Rawname { get; private set; }

        /// <summary> Returns true if the Use method has been called already </summary>
        public bool WasUsed { get; private set; }

        /// <summary> Delayed initialization of the referenced type </summary>
        /// <returns> ITypeDefinition of the type </returns>
        public ITypeDefinition UseTicket()
        {
            // A ticket is single use until Refresh is called.
            if (WasUsed) throw new NotSupportedException("Type ticket cannot be used more than once");
            // The flag is set before the loader runs, so a loader that throws still leaves the
            // ticket marked as used until Refresh.
            WasUsed = true;
            return _loader.Invoke();
        }
        #endregion
        #region SECTION: Internal

        /// <summary> Invalidate the use state </summary>
        internal void Refresh()
        {
            // Allows UseTicket to run the loader again.
            WasUsed = false;
        }

        #endregion
        #region SECTION: Private

        private readonly TypeLoader _loader;
        #endregion
    }
}
