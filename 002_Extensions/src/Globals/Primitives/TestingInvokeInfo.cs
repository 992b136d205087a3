/*
 * Fixed IInvokeInfo for testing: it reports no dependencies, is never dirty, and just holds
 * whatever Instructions and Language it is given.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    class TestingInvokeInfo : IInvokeInfo
    {
        #region IInvokeInfo Members

        public IDependency[] Dependencies
        {
            get { return new IDependency[0]; }
        }

        public object Instructions
        {get;set;}

        public bool IsDirty
        {
            get { return false; }
        }

        public string Language
        {get;set;}

        #endregion
    }
}
