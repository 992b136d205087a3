/*
 * Builds the expression node for a method call found in parsed source. GetCall resolves the
 * method's declared return type through the context and keeps the receiver, method info and
 * arguments. It then derives the call's source span from the receiver, the syntax node and the
 * arguments. Every setter is private, so callers only read the result.
 */
using System;
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	class CodeCall : ICodeCall
	{
		#region ICodeCall Members

		public ICodeValueProvider CalledObject { get; private set; }
		public ICodeValueProvider[] Arguments { get; private set; }

		public IMethodInfo MethodInfo { get; private set; }

		public IType ReturnedType { get; private set; }

		/// <summary>
		/// Throws a NodeException tied to the node when the context cannot find the return type, so
		/// a call is never built with an unknown ReturnedType.
		/// </summary>
		internal static CodeCall GetCall(ICodeValueProvider obj, IMethodInfo methodInfo, IContext _context, INodeAST node, ICodeValueProvider[] arguments = null)
		{
			IType returnType = _context.FindType(methodInfo.ReturnType);
			if (returnType == null)
				throw new NodeException("cannot resolve call return type: " + methodInfo.ReturnType, node);

			CodeCall call = new CodeCall();
			call.Arguments = arguments == null ? new ICodeValueProvider[0] : arguments;
			// NextArgument marks where the argument list ends: the node's ending token when there
			// are no arguments, otherwise the end of the last argument.
			if (call.Arguments.Length == 0) call.NextArgument = node.EndingToken.Position;
			else call.NextArgument = arguments[arguments.Length - 1].End;
			call.CalledObject = obj;
			call.MethodInfo = methodInfo;
			// A call gives a value, so it is never static, not even on a static type reference.
			call.IsStatic = false;
			call.ReturnedType = returnType;
			// The call spans its called object, its own node and its arguments: from the receiver
			// to the closing parenthesis (or to the value that a setter call assigns).
			call.End = later(later(obj.End, node.NodeEnding()), call.NextArgument);
			call.Start = earlier(obj.Start, node.NodeStart());
			if (call.End == null || call.Start==null) throw new NullReferenceException("called object position");
			call.Remove = node.Remove;
			return call;
		}

		/// <summary>
		/// Picks the position with the smaller Offset and keeps the first one on a tie; given
		/// offsets 12 and 5 it returns the second.
		/// </summary>
		private static IPosition earlier(IPosition position1, IPosition position2)
		{
			return position2.Offset < position1.Offset ? position2 : position1;
		}

		/// <summary>
		/// Mirror of earlier: returns the larger Offset, and the first argument when both are
		/// equal.
		/// </summary>
		private static IPosition later(IPosition position1, IPosition position2)
		{
			return position2.Offset > position1.Offset ? position2 : position1;
		}
		#endregion

		#region ICodeValueProvider Members

		public bool IsStatic { get; private set; }

		#endregion

		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.fCall; }
		}
		public IPosition End
		{
			get; private set;
		}

		public IPosition Start
		{
			get; private set;
		}
		public RemoveProvider Remove { get; private set; }
		#endregion

		#region ICodeArgumented Members

		public IPosition NextArgument
		{
			get; private set;
		}

		#endregion
	}
}
