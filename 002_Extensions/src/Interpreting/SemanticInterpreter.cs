/*
 * Exported through MEF as the interpreter for the "SemanticTree_v1.0" language, it hands each
 * request to a fresh InterpretingWorker, so no execution state carries over between calls.
 */
using System;
using System.ComponentModel.Composition;

using MEFEditor.ExtensionPoints;

using Extensions.Globals.Interfaces;

namespace Extensions.Interpreting
{
    /// <summary>
    /// MEF Interpreter 1
    /// </summary>
    [Export(typeof(IInterpreter))]
    internal class SemanticInterpreter : IInterpreter
    {
        /// <summary>
        /// Only instructions that are an ICodeMethod are accepted; anything else raises
        /// NotSupportedException.
        /// </summary>
        public IInstance InterpretMethod(IInvokeInfo invokeInfo, IExecInfo execInfo)
        {
            var instructions = invokeInfo.Instructions;
            var codeMethod = instructions as ICodeMethod;
            if (codeMethod == null)
                throw new NotSupportedException(_errorMsg);

            var worker = new InterpretingWorker(execInfo);
            return worker.InterpretMethod(codeMethod);
        }
        /// <summary>
        /// A value provider is evaluated as one expression; other instructions run as a whole
        /// method, which throws the same way if they are not an ICodeMethod.
        /// </summary>
        public IInstance InterpretInline(IInvokeInfo invokeInfo, IExecInfo execInfo)
        {
            var instructions = invokeInfo.Instructions;
            var valueProvider = instructions as ICodeValueProvider;
            if (valueProvider != null)
            {
                var worker = new InterpretingWorker(execInfo);
                return worker.InterpretInline(valueProvider);
            }
            return InterpretMethod(invokeInfo, execInfo);
        }

        private const string _errorMsg = "MEFInterpreter1 gets unsupported instructions";
        public string[] Languages
        {
            get { return new string[] { "SemanticTree_v1.0" }; }
        }
    }
}
