/*
 * Describes one interpreted line of a method as a span between two source positions, chained to
 * its neighbours in a doubly linked list and optionally nested in an outer block. Each new line
 * links itself as the Next of the line passed as previous, so lines are built in source order. The
 * Get methods map positions and neighbours through an edit transformation, while the plain
 * properties keep their values from construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Interpreting
{
    class InterpretedLine : IInterpretedLine
    {
        /// <summary>
        /// Only the containing method is checked; positions, neighbours and the outer block may be
        /// null. Passing the same previous twice makes the later line replace the earlier one as
        /// its Next.
        /// </summary>
        public InterpretedLine(IInterpretedMethod containingMethod, IPosition lineStart, IPosition lineEnd, InterpretedLine previous, IInterpretedLine outerBlock, int index)
        {
            if (containingMethod == null)
                throw new ArgumentException("containingMethod cannot be null");

            LineEnd = lineEnd;
            LineStart = lineStart;
            Index = index;
            ContainingMethod = containingMethod;
            OuterBlock = outerBlock;
            Previous = previous;
            if (previous != null)
                previous.Next = this;
            
        }


        /// <summary>
        /// A set, so adding the same border object again has no effect.
        /// </summary>
        HashSet<object> _borders = new HashSet<object>();
        internal void AddBorder(object border)
        {
            _borders.Add(border);
        }

        /// <summary>
		/// Gets the method that contains this line.
		/// </summary>
		public IInterpretedMethod ContainingMethod { get; private set; }

        public IPosition LineStart { get; private set; }
        public IPosition LineEnd { get; private set; }

        public IInterpretedLine Previous { get;                  private set; }
        public IInterpretedLine Next { get;             internal set; }
        public IInterpretedLine OuterBlock { get; private set; }

        public IPosition GetStart(IEditTransformation transformation)
        { return transformation.Map(LineStart); }
        public IPosition GetEnd(IEditTransformation transformation)
        { return transformation.Map(LineEnd); }
        public IInterpretedLine GetPrevious(IEditTransformation transformation)
        { return transformation.Map(Previous); }
        public IInterpretedLine GetNext(IEditTransformation transformation)
        { return transformation.Map(Next); }

        public override string ToString()
        {
            ILanguageDefinition def = LineStart.Language;
            // The length read is the end offset minus the start offset; offsets 10 and 25 read 15
            // characters.
            return def.Read(LineStart, LineEnd.Offset - LineStart.Offset).ToString();
        }

        public int Index { get; private set; }
        public object[] Borders
        {
            get 
            { 
                // Builds a new array on each call, so callers cannot change the set through it.
                return _borders.ToArray(); 
            }
        }
    }
}
