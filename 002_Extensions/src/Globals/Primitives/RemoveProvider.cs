/*
 * Describes the text span deleted when a syntax node is removed, kept apart from the span read for
 * that node. The private constructor sets both spans from the node's first token to just past its
 * last token and attaches itself to a parent. The factories then widen removal left to a border
 * node's end, right to a border node's start, or up to the next token. Providers form a tree, and
 * BeforeLinePosition climbs to its root.
 */
using System.Collections.Generic;

using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
	class RemoveProvider : IRemoveProvider
	{
		protected IPosition _remStart;
		public IPosition RemStart { get { return _remStart; } }

		protected IPosition _readStart;
		public IPosition ReadStart { get { return _readStart; } }
		protected IPosition _remEnd;
		public IPosition RemEnd { get { return _remEnd; } }

		protected IPosition _readEnd;
		public IPosition ReadEnd { get { return _readEnd; } }


		private List<IRemoveProvider> _children = new List<IRemoveProvider>();
		private INodeAST _removedNode;
		private AfterRemove afterRemove;
		public AfterRemove AfterRemove { get => afterRemove; internal set => afterRemove = value; }

		public IRemoveProvider[] Children { get { return _children.ToArray(); } }
		private bool isOptional;
		public bool IsOptional { get => isOptional; set => isOptional = value; }
		private bool hasSideEffect;
		public bool HasSideEffect { get => hasSideEffect; set => hasSideEffect = value; }
		private IRemoveProvider parent;
		public IRemoveProvider Parent { get => parent; set => parent = value; }

		private RemoveProvider( RemoveProvider parent, INodeAST removedNode )
		{
			_readStart = _remStart = removedNode.StartingToken.Position;
			_removedNode = removedNode;
			IToken endToken = _removedNode.EndingToken;
			// The end is the last token's position shifted by that token's text length, so the
			// span ends one character past a closing ';'.
			_readEnd = _remEnd = endToken.Position.Shift( endToken.Value.Length );
			if( parent != null )
				parent.AddChild( this );
		}

		public static RemoveProvider GetLeftRemove( RemoveProvider parent, INodeAST leftBorder, INodeAST removedNode )
		{
			RemoveProvider r = new RemoveProvider( parent, removedNode );
			IToken lt = leftBorder.EndingToken;
			// Removal starts right after the left border's last token, so the gap before the node
			// is deleted too, while ReadStart still points at the node itself.
			r._remStart = lt.Position.Shift( lt.Value.Length );
			r.checkBoundaries();
			return r;
		}
		public static RemoveProvider GetRightRemove( RemoveProvider parent, INodeAST removedNode, INodeAST rightBorder )
		{
			RemoveProvider r = new RemoveProvider( parent, removedNode );
			r._remEnd = rightBorder.StartingToken.Position;
			r.checkBoundaries();
			return r;
		}
		public static RemoveProvider GetRemove( RemoveProvider parent, INodeAST removedNode, bool wholeLine = false )
		{
			RemoveProvider r = new RemoveProvider( parent, removedNode );
			if( wholeLine )
			{
				// Rightmost symbols are for ';' and right CR for vb.net
				IToken endToken = removedNode.EndingToken;
				// With wholeLine, removal ends at the start of the token that follows the node's
				// last token; without one, it stays just past the last token.
				if( endToken.Next != null )
					r._remEnd =  endToken.Next.Position ;
			}
			r.checkBoundaries();
			return r;
		}

		private void checkBoundaries()
		{
		}

		/// <summary>
		/// This delegates up the parent chain. The root provider walks its node's AST parents to
		/// the topmost node and maps that node's start through the transformation.
		/// </summary>
		public IPosition BeforeLinePosition( IEditTransformation transf )
		{
			if( Parent != null )
			return Parent.BeforeLinePosition( transf );
			INodeAST iter = _removedNode;
			for( ; iter.Parent != null; iter = iter.Parent )
				;
			return transf.Map( iter.StartingToken.Position );
		}

		public void AddChild( RemoveProvider child )
		{
			_children.Add( child );
			child.Parent = this;
		}
	}
}
