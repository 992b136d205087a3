using System;

using MEFEditor.ExtensionPoints;

namespace Extensions.Interpreting.Editations
{
	class ArgumentWriter : IWriter
	{
		ArgumentKind _argKind;
		IPosition _from;
		IPosition _to;

		public ILanguageDefinition Language { get { return _from.Language; } }

		public ArgumentWriter( IPosition from, IPosition to )
		{
			_from = from;
			_to = to;
		}
		/// <summary>
		/// Append mode leaves _to null. Comma puts a separator before the new argument, and None is
		/// used when the call has no arguments.
		/// </summary>
		public ArgumentWriter( IPosition nextArgPos, ArgumentKind argKind )
		{
			_from = nextArgPos;
			_argKind = argKind;
		}
		public IEditTransformation Write( Object data, IEditTransformation origTransform )
		{
			if( _to == null )
				data = _from.Language.AddArgument( data, _argKind );
			else
				origTransform = StandardTransformations.Remove( origTransform.Map( _from ), origTransform.Map( _to ), origTransform );
			// Earlier edits may have shifted the call text, so the write goes to the mapped position
			// as the removal does.
			return StandardTransformations.Write( origTransform.Map( _from ), origTransform, data );
		}
	}
}
