using System;
using System.Collections.Generic;
using System.Text;
using EnvDTE;
using MEFEditor.ExtensionPoints;

namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Reads and writes the C# source text for <see cref="CSharpDefinition"/>.
    /// A position is a code element and an offset counted from the element's start: the body start
    /// for a function, the start with attributes otherwise (as the syntax parser reads them).
    /// Each position is given in the text as the writes before it left it (the edit transformations
    /// map it so), and writes are buffered until <see cref="Commit"/> applies them, in the order
    /// they came, through the documents' edit points.
    /// </summary>
    static class CodeWriter
    {
        /// <summary>
        /// One buffered write: replace Length characters at the absolute Offset of Document by Text.
        /// </summary>
        private class Edit
        {
            public TextDocument Document;
            public int Offset;
            public int Length;
            public string Text;
        }

        /// <summary>
        /// Writes waiting for Commit, in the order they came.
        /// </summary>
        private static readonly List<Edit> _edits = new List<Edit>();

        /// <summary>
        /// The first write that could not be placed since the last Commit, or null.
        /// </summary>
        private static string _error;

        /// <summary>
        /// Buffers replacing the given length of text at the position by the text.
        /// A position that cannot be placed in its document fails the next Commit.
        /// </summary>
        /// <param name="position">Where the replaced text starts.</param>
        /// <param name="length">The length of the replaced text, 0 for an insertion.</param>
        /// <param name="text">The written text.</param>
        public static void Write(IPosition position, int length, string text)
        {
            try
            {
                TextDocument document;
                int offset = absoluteOffset(position, out document);
                _edits.Add(new Edit { Document = document, Offset = offset, Length = length, Text = text ?? "" });
            }
            catch (Exception ex)
            {
                if (_error == null)
                    _error = string.Format("Cannot write at offset {0} of {1}: {2}", position.Offset, position.Source, ex.Message);
            }
        }

        /// <summary>
        /// Reads the text at the position, with the buffered writes applied.
        /// </summary>
        /// <param name="position">Where the read text starts.</param>
        /// <param name="length">The length of the read text.</param>
        /// <returns>The read text, shorter when the document ends first.</returns>
        public static string Read(IPosition position, int length)
        {
            TextDocument document;
            int offset = absoluteOffset(position, out document);

            TextPoint documentStart = document.StartPoint;
            var text = new StringBuilder(documentStart.CreateEditPoint().GetText(document.EndPoint));
            foreach (var edit in _edits)
            {
                if (edit.Document != document)
                    continue;
                int index = edit.Offset - documentStart.AbsoluteCharOffset;
                text.Remove(index, edit.Length).Insert(index, edit.Text);
            }

            int start = offset - documentStart.AbsoluteCharOffset;
            return text.ToString(start, Math.Min(length, text.Length - start));
        }

        /// <summary>
        /// Applies every buffered write and empties the buffer. When a write could not be placed,
        /// nothing is written.
        /// </summary>
        /// <returns>Null on success, the error text otherwise.</returns>
        public static string Commit()
        {
            var edits = _edits.ToArray();
            var error = _error;
            _edits.Clear();
            _error = null;
            if (error != null)
                return error;

            try
            {
                foreach (var edit in edits)
                {
                    EditPoint point = edit.Document.StartPoint.CreateEditPoint();
                    point.MoveToAbsoluteOffset(edit.Offset);
                    point.ReplaceText(edit.Length, edit.Text, 0);
                }
            }
            catch (Exception ex)
            {
                return "Cannot write the source: " + ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Gives the position's absolute offset in its document as the buffered writes leave it:
        /// the element's start in the unchanged document moves by the writes in front of it.
        /// </summary>
        private static int absoluteOffset(IPosition position, out TextDocument document)
        {
            var element = position.Source as CodeElement;
            if (element == null)
                throw new NotSupportedException("The position is not in a code element");

            var part = element.Kind == vsCMElement.vsCMElementFunction ? vsCMPart.vsCMPartBody : vsCMPart.vsCMPartWholeWithAttributes;
            TextPoint start = element.GetStartPoint(part);
            document = start.Parent;

            int elementStart = start.AbsoluteCharOffset;
            foreach (var before in _edits)
            {
                // A write at the start itself is inside the element, so it does not move the start.
                if (before.Document != document || before.Offset >= elementStart)
                    continue;
                // A start inside the replaced text goes behind the new text.
                elementStart = Math.Max(before.Offset + before.Text.Length, elementStart + before.Text.Length - before.Length);
            }
            return elementStart + position.Offset;
        }
    }
}
