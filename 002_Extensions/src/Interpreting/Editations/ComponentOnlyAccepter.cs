/*
 * Decorates another instance accepter so that only component instances reach it; for any other
 * instance Accept returns null without consulting the wrapped accepter.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
    class ComponentOnlyAccepter : IInstanceAccepter
    {
        public ComponentOnlyAccepter(IInstanceAccepter origAccepter)
        {
            _origAccepter = origAccepter;
        }

        public IEditTransformation Accept(IInstance instance, IEditTransformation origTransf)
        {
            if (!instance.IsComponent)
                return null;
            else
                return _origAccepter.Accept(instance, origTransf);
        }

        private IInstanceAccepter _origAccepter;
    }
}
