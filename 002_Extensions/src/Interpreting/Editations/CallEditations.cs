/*
 * Gives editing hooks for one call: removers for the whole call or for a single argument, an
 * accepter for a new argument, and writers that replace or append an argument. The interpreted
 * line is captured at construction, so the object must be created while the analyzer is on the
 * call's line.
 */
using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
	class CallEditations : ICallEditations
	{
		private ICodeArgumented _argumented;
		private IInterpretedLine _callLine;
		private IAnalyzing _analyzing;
        public CallEditations( ICodeArgumented argumented, IAnalyzing analyzing )
		{
			_argumented = argumented;
			_analyzing = analyzing;
			_callLine = _analyzing.CurrentLine;
			CallRemover = argumented.Remove;
		}
        private IRemoveProvider callRemover;
        public IRemoveProvider CallRemover { get => callRemover; private set => callRemover = value; }

        public IRemoveProvider ArgumentRemover( int index )
		{
			return _argumented.Arguments[index].Remove;
		}
		public IInstanceAccepter ArgumentAccepter()
		{
			ArgumentKind addKind = _argumented.Arguments.Length > 0 ? ArgumentKind.Comma : ArgumentKind.None;
			return new ArgumentAccepter( _callLine, _argumented.NextArgument, addKind );
		}

		public IWriter ArgumentWriter( int index )
		{
			if( index < _argumented.Arguments.Length )
			{
				ICodeValueProvider vp = _argumented.Arguments[index];
				return new ArgumentWriter( vp.Start, vp.End );
			}

			// An index past the last argument appends at NextArgument, with a leading comma only
			// when arguments already exist.
			ArgumentKind addKind = _argumented.Arguments.Length > 0 ? ArgumentKind.Comma : ArgumentKind.None;
			return new ArgumentWriter( _argumented.NextArgument, addKind );
		}
	}
}
