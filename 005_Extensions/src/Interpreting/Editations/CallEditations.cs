using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;

namespace Extensions.Interpreting.Editations
{
    class CallEditations : ICallEditations
    {
        ICodeArgumented _argumented;
        IInterpretedLine _callLine;
        IAnalyzing _analyzing;

        public CallEditations(ICodeArgumented argumented, IAnalyzing analyzing)
        {
            _argumented  = argumented;
            _analyzing = analyzing;

            // The current line is captured once at construction; later changes to CurrentLine do
            // not affect these editations.
            _callLine = _analyzing.CurrentLine;
            CallRemover = argumented.Remove;
        }

        public IRemoveProvider CallRemover { get; private set; }

        public IRemoveProvider ArgumentRemover(int index)
        {
            // The index is not range-checked, so out-of-range values throw.
            return _argumented.Arguments[index].Remove;
        }

        public IInstanceAccepter ArgumentAccepter(string fullname)
        {
            // With existing arguments the new one gets a leading comma; an empty list takes it
            // bare.
            ArgumentKind kind = _argumented.Arguments.Length > 0 ? ArgumentKind.NearOnRight : ArgumentKind.NearOnLeft;
            return new ArgumentAccepter(_callLine, _argumented.NextArgument, kind, fullname);
        }

        public IWriter ArgumentWriter(int index)
        {
            // An existing index replaces that argument's span. Any index at or past the end
            // inserts at NextArgument.
            if (index < _argumented.Arguments.Length)
            {
                ICodeValueProvider start = _argumented.Arguments[index];
                return new ArgumentWriter(start.Start, start.End);
            }
            else
            {
                ArgumentKind kind = _argumented.Arguments.Length > 0 ? ArgumentKind.NearOnRight : ArgumentKind.NearOnLeft;
                return new ArgumentWriter(_argumented.NextArgument, kind);
            }
        }
    }
}
