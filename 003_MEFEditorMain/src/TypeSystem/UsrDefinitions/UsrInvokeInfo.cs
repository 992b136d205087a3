/*
 * Holds a code element as the instructions to invoke and takes its language from that element;
 * IsDirty is always false.
 */
using System;
using EnvDTE;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem.UsrDefinitions
{
    /// <summary>
    /// Describes code within usr-based definition (method, property, etc.)
    /// </summary>
    internal class UsrInvokeInfo : IInvokeInfo
    {
        public UsrInvokeInfo( CodeElement instructions )
        {
            // A null element is rejected with NullReferenceException before its Language is read.
            if( instructions == null ) throw new NullReferenceException( "instructions cannot be null" );
            Language = instructions.Language;
            Instructions = instructions;
        }

        public string Language { get; private set; }
        public object Instructions { get; private set; }
        public IDependency[] Dependencies { get; private set; }
        public bool IsDirty { get { return false; } }
    }
}
