// Stand-in for Visual Studio (not Visual Studio itself): the code model of one C# file, built with
// Roslyn. Its elements are live, as Visual Studio's are: an element finds its declaration again in
// the current text whenever the text changed, and throws the code model's COMException once the
// declaration is gone.
using System.Collections;
using System.Collections.Generic;
using EnvDTE;
using Microsoft.CodeAnalysis;

namespace VisualStudioStandIn
{
    internal class StandInFileCodeModel : FileCodeModel
    {
        /// <summary>
        /// One object per element, so an element read twice is the same object.
        /// </summary>
        private readonly Dictionary<string, StandInCodeElement> _elements = new Dictionary<string, StandInCodeElement>();
        private SemanticModel _semanticModel;

        internal StandInFileCodeModel(StandInProjectItem item)
        {
            Item = item;
        }

        internal StandInProjectItem Item { get; private set; }

        internal TextBuffer Buffer
        {
            get { return Item.Buffer; }
        }

        public ProjectItem Parent
        {
            get { return Item; }
        }

        /// <summary>
        /// Using directives, namespaces and types at the top of the file.
        /// </summary>
        public CodeElements CodeElements
        {
            get { return List(null, ListKind.Members); }
        }

        /// <summary>
        /// The syntax root of the current text; throws once the item left its project.
        /// </summary>
        internal SyntaxNode Root
        {
            get
            {
                if (Item.IsDetached)
                    throw CodeModelError.Create("The file is no longer in the project");
                return Buffer.Tree.GetRoot();
            }
        }

        /// <summary>
        /// The semantic model of the current text in the project's compilation.
        /// </summary>
        internal SemanticModel SemanticModel
        {
            get
            {
                var compilation = Item.Project.GetCompilation();
                var tree = Buffer.Tree;
                if (_semanticModel == null || _semanticModel.Compilation != compilation || _semanticModel.SyntaxTree != tree)
                    _semanticModel = compilation.GetSemanticModel(tree);
                return _semanticModel;
            }
        }

        /// <summary>
        /// The elements of one list of the parent element (of the file for null), optionally only
        /// those of the given categories.
        /// </summary>
        internal StandInCodeElements List(StandInCodeElement parent, ListKind list, string categories = null)
        {
            var node = parent == null ? Root : parent.Node;
            var counts = new Dictionary<string, int>();
            var elements = new ArrayList();
            foreach (var child in Syntax.Children(list, node))
            {
                var id = child.Category + ":" + child.Name;
                int ordinal;
                counts.TryGetValue(id, out ordinal);
                counts[id] = ordinal + 1;
                if (categories == null || categories.Contains(child.Category))
                    elements.Add(element(parent, list, child, ordinal));
            }
            return new StandInCodeElements(elements);
        }

        private StandInCodeElement element(StandInCodeElement parent, ListKind list, SyntaxChild child, int ordinal)
        {
            var key = (parent == null ? "" : parent.Key) + "/" + (int)list + child.Category + ":" + child.Name + "#" + ordinal;
            StandInCodeElement element;
            if (_elements.TryGetValue(key, out element))
                return element;

            var identity = new ElementIdentity(this, parent, list, child.Category, child.Name, ordinal, key);
            switch (child.Category)
            {
                case "U": element = new StandInCodeImport(identity); break;
                case "N": element = new StandInCodeNamespace(identity); break;
                case "C": element = new StandInCodeClass(identity); break;
                case "S": element = new StandInCodeStruct(identity); break;
                case "I": element = new StandInCodeInterface(identity); break;
                case "E": element = new StandInCodeEnum(identity); break;
                case "D": element = new StandInCodeDelegate(identity); break;
                case "F":
                case "g":
                case "s": element = new StandInCodeFunction(identity); break;
                case "P": element = new StandInCodeProperty(identity); break;
                case "V": element = new StandInCodeVariable(identity); break;
                case "e": element = new StandInCodeEvent(identity); break;
                case "p": element = new StandInCodeParameter(identity); break;
                default: element = new StandInCodeAttribute(identity); break;
            }
            _elements[key] = element;
            return element;
        }
    }

    /// <summary>
    /// What identifies an element in its file: the parent element, the list it is in, its category
    /// and name, and which of the same-named elements of that list it is.
    /// </summary>
    internal class ElementIdentity
    {
        internal ElementIdentity(StandInFileCodeModel model, StandInCodeElement parent, ListKind list, string category, string name, int ordinal, string key)
        {
            Model = model;
            Parent = parent;
            List = list;
            Category = category;
            Name = name;
            Ordinal = ordinal;
            Key = key;
        }

        internal StandInFileCodeModel Model { get; private set; }
        internal StandInCodeElement Parent { get; private set; }
        internal ListKind List { get; private set; }
        internal string Category { get; private set; }
        internal string Name { get; private set; }
        internal int Ordinal { get; private set; }
        internal string Key { get; private set; }
    }

    /// <summary>
    /// A list of code elements, as read when it was asked for.
    /// </summary>
    internal class StandInCodeElements : CodeElements
    {
        private readonly ArrayList _elements;

        internal StandInCodeElements(ArrayList elements)
        {
            _elements = elements;
        }

        public IEnumerator GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        public int Count
        {
            get { return _elements.Count; }
        }
    }
}
