/*
 * Reports no parameters: each read of Parameters returns a new empty array, so methods using it
 * appear parameterless.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    internal class TestingParamInfo: IParametersInfo
    {

        public IParameter[] Parameters
        {
            get {
                return new IParameter[0];
            }
        }
    }
}
