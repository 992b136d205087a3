using System;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Test stub: Instructions and Language are plain settable properties, while reading
    /// Dependencies or IsDirty throws NotImplementedException.
    /// </summary>
    class TestingInvokeInfo: IInvokeInfo
    {
        public IDependency[] Dependencies
        {
            get { throw new NotImplementedException(); }
        }

        public object Instructions
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get { throw new NotImplementedException(); }
        }

        public string Language
        {
            get;
            set;
        }

    }
}
