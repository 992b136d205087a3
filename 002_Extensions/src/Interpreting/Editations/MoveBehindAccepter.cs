/*
 * Wraps another accepter. After that accepter takes an instance, the shifted line is moved behind
 * the instance's last modification, but only when both lie in the same method and the line is not
 * already at or after it.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
	class MoveBehindAccepter : IInstanceAccepter
	{
		private IInstanceAccepter _origAccepter;
		private IInterpretedLine _shiftedLine;
		public MoveBehindAccepter( IInstanceAccepter origAccepter, IInterpretedLine shiftedLine )
		{
			_origAccepter = origAccepter;
			_shiftedLine = shiftedLine;
		}

		public IEditTransformation Accept( IInstance instance, IEditTransformation origTransf )
		{
			IEditTransformation t = _origAccepter.Accept( instance, origTransf );
			if( t == null || _shiftedLine == null )
				return t;
			IInterpretedLine lastModif = instance.Editations.GetLastModification( t );
			if( !ReferenceEquals( lastModif.ContainingMethod, _shiftedLine.ContainingMethod ) )
				return t;
			IInterpretedLine myLastModif = t.Map( _shiftedLine );
			// The line is already ordered, so the transformation is kept unchanged.
			if( StandardEditations.IsLEQ( lastModif, myLastModif, t ) )
				return t;
			IEditTransformation shift = StandardTransformations.GetShifting( myLastModif, lastModif, t );
			return shift;
		}
	}
}
