namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// A transformation made on top of an earlier one: it maps positions and lines through the
    /// earlier transformation first, then through its own change. Positions are relative to their
    /// source element, so only positions in the changed element move.
    /// </summary>
    internal abstract class ChainedTransformation : IEditTransformation
    {
        /// <summary>The earlier transformation.</summary>
        protected readonly IEditTransformation Orig;

        protected ChainedTransformation(IEditTransformation orig)
        {
            Orig = orig;
        }

        public IPosition Map(IPosition position)
        {
            IPosition mapped = Orig.Map(position);
            return mapped == null ? null : MapOwn(mapped);
        }

        public IInterpretedLine Map(IInterpretedLine line)
        {
            IInterpretedLine mapped = Orig.Map(line);
            return mapped == null ? null : MapOwn(mapped);
        }

        /// <summary>Maps a position of the code before this change (after the earlier ones).</summary>
        internal abstract IPosition MapOwn(IPosition position);

        /// <summary>Maps a line of the code before this change; lines stay by default.</summary>
        internal virtual IInterpretedLine MapOwn(IInterpretedLine line)
        {
            return line;
        }

        /// <summary>Whether both positions are relative to the same source element.</summary>
        internal static bool SameSource(IPosition position1, IPosition position2)
        {
            return Equals(position1.Source, position2.Source);
        }
    }

    /// <summary>
    /// Inserts data at a position; positions at or behind it move by the data's length.
    /// </summary>
    internal class WriteTransformation : ChainedTransformation
    {
        private readonly IPosition _position;
        private readonly int _length;

        public WriteTransformation(IPosition position, IEditTransformation orig, object data)
            : base(orig)
        {
            _position = position;
            _length = position.Language.Length(data);
            position.Language.Write(data, position, 0);
        }

        internal override IPosition MapOwn(IPosition position)
        {
            if (SameSource(position, _position) && position.Offset >= _position.Offset)
                return position.Shift(_length);
            return position;
        }
    }

    /// <summary>
    /// Removes the code between two positions; positions behind it move back, positions inside it
    /// go to its start, and lines lying inside it are gone.
    /// </summary>
    internal class RemoveTransformation : ChainedTransformation
    {
        private readonly IPosition _from;
        private readonly IPosition _to;

        public RemoveTransformation(IPosition from, IPosition to, IEditTransformation orig)
            : base(orig)
        {
            _from = from;
            _to = to;
            from.Language.Write(string.Empty, from, to.Offset - from.Offset);
        }

        internal override IPosition MapOwn(IPosition position)
        {
            if (!SameSource(position, _from) || position.Offset <= _from.Offset)
                return position;
            if (position.Offset >= _to.Offset)
                return position.Shift(_from.Offset - _to.Offset);
            return position.Shift(_from.Offset - position.Offset);
        }

        internal override IInterpretedLine MapOwn(IInterpretedLine line)
        {
            IPosition start = Orig.Map(line.LineStart);
            IPosition end = Orig.Map(line.LineEnd);
            if (start != null && end != null && SameSource(start, _from) && SameSource(end, _from) &&
                start.Offset >= _from.Offset && end.Offset <= _to.Offset)
                return null;
            return line;
        }
    }

    /// <summary>
    /// Moves the code of a line behind another line: positions in the moved code go with it, the
    /// others move as the removal and the insertion make them.
    /// </summary>
    internal class ShiftingTransformation : ChainedTransformation
    {
        private readonly IPosition _start;
        private readonly IPosition _end;
        private readonly IPosition _target;
        private readonly RemoveTransformation _removal;
        private readonly WriteTransformation _insertion;

        public ShiftingTransformation(IInterpretedLine shiftedLine, IInterpretedLine behindLine, IEditTransformation orig)
            : base(orig)
        {
            _start = shiftedLine.GetStart(orig);
            _end = shiftedLine.GetEnd(orig);
            ILanguageDefinition language = _start.Language;
            object code = language.Read(_start, _end.Offset - _start.Offset);

            _removal = new RemoveTransformation(_start, _end, orig);
            _target = behindLine.GetEnd(_removal);
            _insertion = new WriteTransformation(_target, _removal, code);
        }

        internal override IPosition MapOwn(IPosition position)
        {
            if (SameSource(position, _start) && position.Offset >= _start.Offset && position.Offset <= _end.Offset)
                return _target.Shift(position.Offset - _start.Offset);
            return _insertion.MapOwn(_removal.MapOwn(position));
        }
    }
}
