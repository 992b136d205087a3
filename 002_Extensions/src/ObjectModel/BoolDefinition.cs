/*
 * Defines the interpreter's bool type under the alias bool. Comparison orders false before true,
 * and and, or and not are registered as operators that cast their operands to bool. It also
 * exposes ToString and loads raw Boolean values straight into the value data field.
 */
using System;
using System.ComponentModel.Composition;

using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
	[Export( typeof( ITypeDefinition ) )]
	class BoolDefinition : OperatorTemplate
	{
		/// <summary>
		/// Only the pair (false, true) is less-than, so for example lessThan(true, false) and
		/// lessThan(true, true) both give false.
		/// </summary>
		private static Relation lessThan = ( a, b ) => !(bool)a && (bool)b;
		private static MathUnaryOp notOp = ( a ) => !(bool)a;
		private static BoolOp andOp = ( a, b ) => a && b;
		private static BoolOp orOp = ( a, b ) => a || b;
		public BoolDefinition()
		{
			_alias = "bool";
			_rawName = typeof( bool ).FullName;
			SetCompare( lessThan );
			SetBool( new MathBinaryOp( ( a, b ) => Conv( a, b, andOp ) ), new MathBinaryOp( ( a, b ) => Conv( a, b, orOp ) ), notOp );

			NativeInvokeInfo tostring = Create( _toString, "System.String", new string[0] );
			AddMethod( "ToString", tostring, true );
		}
		internal IInstance _toString( IExecInfo info )
		{
			IParsingServices services = (IParsingServices)info;
			return services.InstanceCreator.CreateInstance( "System.String", info.This.Value.ToString() );
		}
		private Object Conv( Object o1, Object o2, BoolOp op )
		{
			return op( (bool)o1, (bool)o2 );
		}
		public override bool CanLoadFrom( object data )
		{
			return data is Boolean;
		}
		public override void DirectLoad( IExecInfo info, object data )
		{
			info.SetData( ".mefeditor.value-dataField", data );
		}
		public override bool PreloadRoutines( ITypeLoadingConnector connector, IAssembly runtime )
		{
			return true;
		}
	}
}
