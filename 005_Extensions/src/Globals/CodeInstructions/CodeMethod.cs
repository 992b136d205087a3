using System.Collections.Generic;
using System.Linq;
using Extensions.Globals.Interfaces;

namespace Extensions.Globals.CodeInstructions
{
	class CodeMethod : ICodeMethod
	{
		public CodeMethod(IEnumerable<IVariableInfo> locals, ICodeInstruction firstInstruction)
		{
			// Copies the locals once, so a lazy sequence is enumerated only here and later changes
			// to the source are not seen. Null locals throw ArgumentNullException.
			this.Locals = locals.ToArray();
			this.FirstInstruction = firstInstruction;
		}


		public IVariableInfo[] Locals
		{
			get;
			private set;
		}


		public ICodeInstruction FirstInstruction
		{
			get;
			private set;
		}
	}
}
