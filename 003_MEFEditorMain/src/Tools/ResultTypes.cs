/*
 * Two small holders used during change analysis: LineChange records a changed character range in a
 * document's project item, and ElementChange pairs a code element node with a kind of change. A
 * removed change marks its node as removed on construction, and equality treats any two changes on
 * the same node as equal when either is a removal, so collections of changes merge them per node.
 */
using EnvDTE;
using EnvDTE80;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ChangesHandling;

namespace MEFEditor.Main.Tools
{
    internal class LineChange
    {
        public readonly ProjectItem Item;
        /// <summary>
        /// Document length as supplied by the caller at the time of the change, not read from the
        /// document here.
        /// </summary>
        public readonly int DocumentLength;
        public readonly int Start;
        public readonly int End;
        internal int Shortening; //only for analysis

        public LineChange(Document doc, int docLen, int changeStart, int changeEnd)
        {
            Item = doc.ProjectItem;
            DocumentLength = docLen;
            Start = changeStart;
            End = changeEnd;
        }
    }

    internal class ElementChange
    {
        public readonly ElementNode Node;
        public readonly ChangeKind Kind;

        public ElementChange(ElementNode node, ChangeKind change)
        {
            Node = node;
            Kind = change;
            // Construction changes the shared node, so every other change holding the same node
            // sees it as removed.
            if (Kind == ChangeKind.removed)
                Node.Removed = true;
        }

        public override string ToString()
        {
            string text = Kind.ToString();
            // The element name is appended only for nodes not marked as removed.
            if(!Node.Removed)
                text += " " + Node.Element.FullName;
            return text;
        }

        public override bool Equals(object obj)
        {
            // Nodes are compared by reference; if either change is a removal they are equal
            // regardless of kind, otherwise kinds must match, so two non-removal kinds on one node
            // stay distinct.
            ElementChange EA = obj as ElementChange;
            if (EA == null)
                return false;
            else if ((object)EA.Node != (object)Node)
                return false;

            else if (EA.Kind != ChangeKind.removed && Kind != ChangeKind.removed)
                return EA.Kind == Kind;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashing only the node keeps equal changes, which always share a node, in the same
            // bucket.
            return Node.GetHashCode();
        }
    }
}
