using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using EnvDTE;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ChangesHandling
{
    /// <summary>
    /// Node of a tree that mirrors the code elements of one source file (namespaces, types and
    /// their members) with their text spans. Comparing the tree with a new reading of the file
    /// tells which elements an edit added, removed or changed.
    /// </summary>
    internal class ElementNode
    {
        /// <summary>
        /// The element as first read. A node matched by a later reading keeps it, because the
        /// dependencies of the type system are registered on this object.
        /// </summary>
        public readonly CodeElement Element;

        public bool Removed { get; set; }

        private readonly vsCMElement _kind;
        private readonly string _name;
        private int _start, _end, _bodyStart, _bodyEnd;
        private List<ElementNode> _children = new List<ElementNode>();

        /// <summary>
        /// Only filled on the root of a file: the imported namespaces, each with the full name of
        /// the namespace that holds the using directive (null at file level).
        /// </summary>
        private List<KeyValuePair<string, string>> _imports = new List<KeyValuePair<string, string>>();

        private ElementNode(CodeElement element, vsCMElement kind, string name)
        {
            Element = element;
            _kind = kind;
            _name = name;
        }

        /// <summary>
        /// Reads the elements of a file. Returns null for an item without code model.
        /// </summary>
        public static ElementNode Read(ProjectItem item)
        {
            FileCodeModel model = item.FileCodeModel;
            if (model == null)
                return null;

            var root = new ElementNode(null, vsCMElement.vsCMElementOther, item.Name);
            root._end = int.MaxValue;
            root.readChildren(model.CodeElements, null, root);
            return root;
        }

        /// <summary>
        /// Type elements of the file, nested types included.
        /// </summary>
        public IEnumerable<CodeElement> Types
        {
            get { return allNodes().Where(node => node.isType).Select(node => node.Element); }
        }

        /// <summary>
        /// Namespaces imported by using directives that are in effect at the element with the given
        /// full name.
        /// </summary>
        public IEnumerable<string> GetImports(string elementFullname)
        {
            return _imports
                .Where(import => import.Key == null || elementFullname.StartsWith(import.Key + "."))
                .Select(import => import.Value);
        }

        /// <summary>
        /// Brings the tree up to the newer reading of the file, in which the text between start and
        /// end has been edited, and returns the changes of the elements.
        /// </summary>
        public HashSet<ElementChange> Update(ElementNode newer, int start, int end)
        {
            var changes = new HashSet<ElementChange>();
            bool importsChanged = !_imports.SequenceEqual(newer._imports);
            _imports = newer._imports;
            update(newer, start, end, changes);

            // Names in every type of the file resolve through the using directives.
            if (importsChanged)
                foreach (var node in allNodes().Where(node => node.isType))
                    changes.Add(new ElementChange(node, ChangeKind.changed));
            return changes;
        }

        /// <summary>
        /// Every element of the file is removed, as when the file leaves the project.
        /// </summary>
        public HashSet<ElementChange> RemoveAll()
        {
            var changes = new HashSet<ElementChange>();
            foreach (var child in _children)
                child.addChanges(ChangeKind.removed, changes);
            return changes;
        }

        /// <summary>
        /// Returns true when the declaration of this element changed in a way that changes the
        /// type holding it, i.e. when this is a member whose header changed.
        /// </summary>
        private bool update(ElementNode newer, int start, int end, HashSet<ElementChange> changes)
        {
            _start = newer._start;
            _end = newer._end;
            _bodyStart = newer._bodyStart;
            _bodyEnd = newer._bodyEnd;

            bool changed = false;
            var unmatched = new List<ElementNode>(_children);
            var children = new List<ElementNode>();
            foreach (var newChild in newer._children)
            {
                var oldChild = unmatched.FirstOrDefault(child => child._kind == newChild._kind && child._name == newChild._name);
                if (oldChild == null)
                {
                    newChild.addChanges(ChangeKind.added, changes);
                    changed |= newChild.isMember;
                    children.Add(newChild);
                    continue;
                }

                unmatched.Remove(oldChild);
                children.Add(oldChild);
                if (oldChild.update(newChild, start, end, changes))
                    changed = true;
            }
            foreach (var removed in unmatched)
            {
                removed.addChanges(ChangeKind.removed, changes);
                changed |= removed.isMember;
            }
            _children = children;

            // An edit inside a child was handled by the child; any other edit in the span of this
            // element changes its own text.
            bool touched = start <= _end && end >= _start && !_children.Any(child => child._start <= start && end <= child._end);
            if (touched && _kind == vsCMElement.vsCMElementFunction && _bodyStart <= start && end <= _bodyEnd)
            {
                changes.Add(new ElementChange(this, ChangeKind.bodyChanged));
                return false;
            }

            changed |= touched;
            if (changed && (isType || isMember))
                changes.Add(new ElementChange(this, ChangeKind.changed));
            return changed && isMember;
        }

        /// <summary>
        /// An added subtree reports its types, which need registering; a removed one reports every
        /// element that dependencies may be registered on.
        /// </summary>
        private void addChanges(ChangeKind kind, HashSet<ElementChange> changes)
        {
            if (isType || (kind == ChangeKind.removed && isMember))
                changes.Add(new ElementChange(this, kind));
            foreach (var child in _children)
                child.addChanges(kind, changes);
        }

        private void readChildren(CodeElements elements, string scope, ElementNode root)
        {
            foreach (CodeElement element in elements)
            {
                var kind = element.Kind;
                switch (kind)
                {
                    case vsCMElement.vsCMElementImportStmt:
                        root._imports.Add(new KeyValuePair<string, string>(scope, ((EnvDTE80.CodeImport)element).Namespace));
                        continue;
                    case vsCMElement.vsCMElementNamespace:
                    case vsCMElement.vsCMElementClass:
                    case vsCMElement.vsCMElementStruct:
                    case vsCMElement.vsCMElementInterface:
                    case vsCMElement.vsCMElementEnum:
                    case vsCMElement.vsCMElementFunction:
                    case vsCMElement.vsCMElementVariable:
                    case vsCMElement.vsCMElementProperty:
                        break;
                    default:
                        continue;
                }

                var node = new ElementNode(element, kind, element.Name);
                node.readSpan();
                _children.Add(node);
                if (kind == vsCMElement.vsCMElementNamespace)
                    node.readChildren(element.Children, element.FullName, root);
                else if (node.isType)
                    node.readChildren(element.Children, scope, root);
                else if (kind == vsCMElement.vsCMElementProperty)
                    node.readAccessors((CodeProperty)element);
            }
        }

        private void readAccessors(CodeProperty property)
        {
            foreach (CodeElement accessor in new[] { property.Getter, property.Setter })
            {
                if (accessor == null)
                    continue;
                var node = new ElementNode(accessor, vsCMElement.vsCMElementFunction, accessor.Name);
                node.readSpan();
                _children.Add(node);
            }
        }

        /// <summary>
        /// An element whose position cannot be read spans the whole file, so every edit of the file
        /// changes it. A function without a body gets an empty body span.
        /// </summary>
        private void readSpan()
        {
            try
            {
                _start = Element.StartPoint.AbsoluteCharOffset;
                _end = Element.EndPoint.AbsoluteCharOffset;
            }
            catch (COMException)
            {
                _start = 0;
                _end = int.MaxValue;
            }

            _bodyStart = 0;
            _bodyEnd = -1;
            if (_kind != vsCMElement.vsCMElementFunction)
                return;
            try
            {
                _bodyStart = Element.GetStartPoint(vsCMPart.vsCMPartBody).AbsoluteCharOffset;
                _bodyEnd = Element.GetEndPoint(vsCMPart.vsCMPartBody).AbsoluteCharOffset;
            }
            catch (COMException)
            {
            }
        }

        private bool isType
        {
            get { return Element != null && _kind != vsCMElement.vsCMElementNamespace && _kind != vsCMElement.vsCMElementFunction && _kind != vsCMElement.vsCMElementVariable && _kind != vsCMElement.vsCMElementProperty; }
        }

        private bool isMember
        {
            get { return _kind == vsCMElement.vsCMElementFunction || _kind == vsCMElement.vsCMElementVariable || _kind == vsCMElement.vsCMElementProperty; }
        }

        private IEnumerable<ElementNode> allNodes()
        {
            return _children.SelectMany(child => new[] { child }.Concat(child.allNodes()));
        }
    }
}
