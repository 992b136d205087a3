using MEFEditor.ExtensionPoints;
using Mono.Cecil;

namespace Extensions.Globals.Primitives
{
    class TestingParamInfo : IParametersInfo
    {

        #region IParametersInfo Members

        public IParameter[] Parameters
        {
            // Always a new empty array, so every stub method takes no parameters.
            get { return new IParameter[] { }; }
        }

        #endregion
    }
}
