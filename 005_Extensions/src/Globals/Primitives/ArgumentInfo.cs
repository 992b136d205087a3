using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Wraps an argument instance; the optional value provider is accepted but not stored.
    /// </summary>
    internal class ArgumentInfo : IArgumentInfo
    {
        #region Constructor


        public ArgumentInfo(IInstance instance, ICodeValueProvider node = null)
        {
            Instance = instance;
        }

        #endregion

        #region Properties

        public IInstance Instance { get; private set; }

        #endregion
    }
}
