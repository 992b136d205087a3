/*
 * Pairs an import join point with an export join point; the constructor rejects any other
 * combination.
 */
using System;
using MEFEditor.ExtensionPoints;
using Extensions.ObjectModel;

namespace Extensions.ObjectModel
{
    public class Join
    {
        public readonly JoinPoint Import;
        public readonly JoinPoint Export;
        /// <summary>
        /// Unlike the two points, this flag stays writable after construction.
        /// </summary>
        public bool IsErrorJoin;

        public Join(JoinPoint import, JoinPoint export )
        {
            // Throws unless the import point holds an IImport and the export point an IExport.
            if (import.Point is IImport == false || export.Point is IExport == false)
                throw new NotSupportedException("not supported join points");
            Import = import; 
            Export = export;
        }
    }
}
