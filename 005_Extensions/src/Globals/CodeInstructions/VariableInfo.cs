/*
 * Models a declared variable for code editing. VariableInfo holds the declaration's name, type and
 * constant flag, plus every CodeVariable registered to it. CodeDeclaration wraps a declaration
 * node, builds a VariableInfo from its name node (argument 1) and creates the CodeVariable for
 * that name. It also hooks the declaration's remove provider. When the declaration is removed
 * while a registered variable survives, a fresh declaration line is written before that variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	internal class VariableInfo : IVariableInfo
	{
		/// <summary>
		/// Kept in registration order, which renewDeclaration scans. Variables hands out a copy, so
		/// callers cannot change this list.
		/// </summary>
		private List<ICodeVariable> _variables = new List<ICodeVariable>();

		public VariableInfo(IType type, bool isConstant, INodeAST node)
		{
			VariableType = type;
			IsConstant = isConstant;

			Name = node.Value;
		}

		#region IVariableInfo Members

		public string Name { get; private set; }

		public bool IsConstant { get; private set; }

		public IType VariableType { get; private set; }

		public ICodeVariable[] Variables
		{
			get { return _variables.ToArray(); }
		}

		public void RegisterVariable(ICodeVariable variable)
		{
			if (variable == null)
				throw new ArgumentNullException("variable cannot be null");
			_variables.Add(variable);
		}

		#endregion
	}

	internal class CodeDeclaration : ICodeDeclaration
	{
		public CodeDeclaration(IType type, bool isConstant, INodeAST declNode, IContext context)
		{
			Start = NodeTools.NodeStart(declNode);
			End = NodeTools.NodeEnding(declNode);
			Remove = declNode.Remove;

			Node = declNode;

			// renew remove provider
			var nameNode = declNode.Arguments[1];
			// Gives the name node a remove provider derived from the declaration's own, so
			// removing the name is tracked apart from the declaration node.
			nameNode.Remove = RemoveProvider.GetRemove(declNode.Remove, declNode);

			InternalVariableInfo = new VariableInfo(type, isConstant, nameNode);

			var remove = declNode.Remove;
			var repairRemove = remove;
			// The lambda captures context, because the later call gets only the transformation and
			// the removed providers.
			repairRemove.AfterRemove = (origTransf, removed) => renewDeclaration(origTransf, removed, context);

			// This must run after InternalVariableInfo is set, because the CodeVariable
			// constructor registers itself on that info.
			Variable = new CodeVariable(InternalVariableInfo, nameNode);	// registers to InternalVariableInfo.Variables
		}

		/// <summary>
		/// Collects the removed providers into a set and takes the first registered variable whose
		/// provider is not in it. A declaration line built from the info's name and type, in that
		/// position's language, is written just before that variable. For example, if variables A
		/// and B are registered and only A's provider is removed, the line goes before B. If every
		/// variable was removed, origTransf comes back unchanged.
		/// </summary>
		private IEditTransformation renewDeclaration(IEditTransformation origTransf, IEnumerable<IRemoveProvider> removedProviders, IContext context)
		{
			var removed = new HashSet<IRemoveProvider>(removedProviders);
			foreach (var v in VariableInfo.Variables)
			{
				if (!removed.Contains(v.Remove))
				{
					var pos = v.Remove.BeforeLinePosition(origTransf);
					var lang = pos.Language;
					var decl = lang.Declaration(VariableInfo.Name, VariableInfo.VariableType, context);
					decl = lang.Line(decl);
					var transf = StandardTransformations.Write(pos, origTransf, decl);
					return transf;
				}
			}
			return origTransf;
		}

		internal VariableInfo InternalVariableInfo { get; private set; }

		#region ICodeDeclaration Members

		public IVariableInfo VariableInfo
		{
			get { return InternalVariableInfo; }
		}

		public ICodeVariable Variable { get; private set; }

		#endregion
		#region ICodeStatement Members

		public INodeAST Node { get; private set; }

		#endregion

		#region ICodeValueProvider Members

		public bool IsStatic
		{
			get { return false; }
		}

		public IType ReturnedType
		{
			get { return VariableInfo.VariableType; }
		}

		#endregion
		#region ICodeLValue Members

		public IType AcceptedType
		{
			get { return ReturnedType; }
		}

		#endregion
		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.declaration; }
		}

		public IPosition End { get; private set; }

		public IPosition Start { get; private set; }

		public RemoveProvider Remove { get; private set; }

		#endregion

	}

	internal class CodeVariable : ICodeVariable
	{
		/// <summary>
		/// Construction has a side effect: the new variable is appended to variableInfo's list at
		/// once.
		/// </summary>
		public CodeVariable(VariableInfo variableInfo, INodeAST node)
		{
			VariableInfo = variableInfo;

			End = NodeTools.NodeEnding(node);
			Start = NodeTools.NodeStart(node);
			Remove = node.Remove;

			variableInfo.RegisterVariable(this);
		}

		#region ICodeValueProvider Members

		public IType ReturnedType
		{
			get { return VariableType; }
		}

		#endregion
		#region ICodeLValue Members

		public IType AcceptedType
		{
			get { return VariableType; }
		}

		#endregion
		#region ICodeVariable Members

		public IType VariableType
		{
			get { return VariableInfo.VariableType; }
		}

		public NodeKind Kind
		{
			get { return NodeKind.variable; }
		}

		public IPosition End { get; private set; }

		public IPosition Start { get; private set; }

		public RemoveProvider Remove { get; private set; }

		public IVariableInfo VariableInfo { get; private set; }
		public bool IsStatic { get { return false; } }
		#endregion

	}
}
