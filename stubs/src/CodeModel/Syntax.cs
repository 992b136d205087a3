// Stand-in for Visual Studio (not Visual Studio itself): how the code model sees a C# syntax tree:
// which syntax nodes are code elements under which names, their full names, and the spans of their
// parts (vsCMPart).
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The lists of child elements an element has.
    /// </summary>
    internal enum ListKind
    {
        /// <summary>
        /// Using directives, namespaces and types of a file or namespace; members of a type.
        /// </summary>
        Members,
        Accessors,
        Parameters,
        Attributes,
    }

    /// <summary>
    /// A syntax node that is a code element. Category tells which element it is: U using, N
    /// namespace, C class, S struct, I interface, E enum, D delegate, F function, P property, V
    /// variable, e event, g getter, s setter, p parameter, a attribute.
    /// </summary>
    internal struct SyntaxChild
    {
        internal SyntaxNode Node;
        internal string Category;
        internal string Name;

        internal SyntaxChild(SyntaxNode node, string category, string name)
        {
            Node = node;
            Category = category;
            Name = name;
        }
    }

    internal static class Syntax
    {
        /// <summary>
        /// The children of the node in one list, in source order.
        /// </summary>
        internal static List<SyntaxChild> Children(ListKind list, SyntaxNode node)
        {
            var result = new List<SyntaxChild>();
            switch (list)
            {
                case ListKind.Members:
                    addMembers(node, result);
                    break;
                case ListKind.Accessors:
                    addAccessors(node, result);
                    break;
                case ListKind.Parameters:
                    foreach (var parameter in parameters(node))
                        result.Add(new SyntaxChild(parameter, "p", parameter.Identifier.Text));
                    break;
                case ListKind.Attributes:
                    foreach (var attribute in AttributeLists(node).SelectMany(attributeList => attributeList.Attributes))
                        result.Add(new SyntaxChild(attribute, "a", clean(attribute.Name.ToString())));
                    break;
            }
            return result;
        }

        /// <summary>
        /// Full name of the namespace or type that holds the node, "" at the top of a file.
        /// </summary>
        internal static string ContainerName(SyntaxNode node)
        {
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                var type = parent as BaseTypeDeclarationSyntax;
                if (type != null)
                    return TypeFullName(type);
                var ns = parent as BaseNamespaceDeclarationSyntax;
                if (ns != null)
                    return NamespaceFullName(ns);
            }
            return "";
        }

        internal static string Join(string container, string name)
        {
            return container == "" ? name : container + "." + name;
        }

        internal static string NamespaceFullName(BaseNamespaceDeclarationSyntax ns)
        {
            return Join(ContainerName(ns), clean(ns.Name.ToString()));
        }

        /// <summary>
        /// Type full name with its type parameters, e.g. N.Outer.Inner&lt;T,U&gt;.
        /// </summary>
        internal static string TypeFullName(SyntaxNode type)
        {
            var identifier = type is BaseTypeDeclarationSyntax ? ((BaseTypeDeclarationSyntax)type).Identifier : ((DelegateDeclarationSyntax)type).Identifier;
            var parameters = type is TypeDeclarationSyntax ? ((TypeDeclarationSyntax)type).TypeParameterList : (type as DelegateDeclarationSyntax)?.TypeParameterList;
            var name = identifier.Text;
            if (parameters != null && parameters.Parameters.Count > 0)
                name += "<" + string.Join(",", parameters.Parameters.Select(parameter => parameter.Identifier.Text)) + ">";
            return Join(ContainerName(type), name);
        }

        /// <summary>
        /// The attribute lists that belong to the element of the node.
        /// </summary>
        internal static SyntaxList<AttributeListSyntax> AttributeLists(SyntaxNode node)
        {
            if (node is VariableDeclaratorSyntax)
                node = node.Parent.Parent;
            if (node is MemberDeclarationSyntax)
                return ((MemberDeclarationSyntax)node).AttributeLists;
            if (node is ParameterSyntax)
                return ((ParameterSyntax)node).AttributeLists;
            if (node is AccessorDeclarationSyntax)
                return ((AccessorDeclarationSyntax)node).AttributeLists;
            return default(SyntaxList<AttributeListSyntax>);
        }

        /// <summary>
        /// The modifiers of a member or accessor.
        /// </summary>
        internal static SyntaxTokenList Modifiers(SyntaxNode node)
        {
            if (node is VariableDeclaratorSyntax)
                node = node.Parent.Parent;
            if (node is MemberDeclarationSyntax)
                return ((MemberDeclarationSyntax)node).Modifiers;
            if (node is AccessorDeclarationSyntax)
                return ((AccessorDeclarationSyntax)node).Modifiers;
            return default(SyntaxTokenList);
        }

        internal static bool Has(SyntaxTokenList modifiers, SyntaxKind kind)
        {
            return modifiers.Any(modifier => modifier.IsKind(kind));
        }

        /// <summary>
        /// The access the modifiers give, or the given default when they give none.
        /// </summary>
        internal static vsCMAccess Access(SyntaxTokenList modifiers, vsCMAccess defaultAccess)
        {
            bool isPublic = Has(modifiers, SyntaxKind.PublicKeyword), isPrivate = Has(modifiers, SyntaxKind.PrivateKeyword);
            bool isProtected = Has(modifiers, SyntaxKind.ProtectedKeyword), isInternal = Has(modifiers, SyntaxKind.InternalKeyword);
            if (isPublic)
                return vsCMAccess.vsCMAccessPublic;
            if (isProtected && isInternal)
                return vsCMAccess.vsCMAccessProjectOrProtected;
            if (isProtected)
                return vsCMAccess.vsCMAccessProtected;
            if (isInternal)
                return vsCMAccess.vsCMAccessProject;
            if (isPrivate)
                return vsCMAccess.vsCMAccessPrivate;
            return defaultAccess;
        }

        /// <summary>
        /// The access of a member that states none: public in interfaces and enums, private in
        /// classes and structs, internal for a type at namespace level.
        /// </summary>
        internal static vsCMAccess DefaultAccess(SyntaxNode node)
        {
            if (node is VariableDeclaratorSyntax)
                node = node.Parent.Parent;
            var parent = node.Parent;
            if (parent is InterfaceDeclarationSyntax || parent is EnumDeclarationSyntax)
                return vsCMAccess.vsCMAccessPublic;
            if (parent is BaseTypeDeclarationSyntax)
                return vsCMAccess.vsCMAccessPrivate;
            return vsCMAccess.vsCMAccessProject;
        }

        /// <summary>
        /// 0-based start and end of a part of the element of the node: the parts the editor asks
        /// for (whole, whole with attributes, body). Throws the code model's COMException for a
        /// body the element does not have.
        /// </summary>
        internal static void Part(SyntaxNode node, vsCMPart part, out int start, out int end)
        {
            var whole = wholeNode(node);
            switch (part)
            {
                case vsCMPart.vsCMPartWhole:
                    start = wholeStart(whole);
                    end = whole.Span.End;
                    return;
                case vsCMPart.vsCMPartWholeWithAttributes:
                    start = whole.SpanStart;
                    end = whole.Span.End;
                    return;
                case vsCMPart.vsCMPartBody:
                    body(node, out start, out end);
                    return;
                default:
                    throw new System.NotImplementedException();
            }
        }

        private static void addMembers(SyntaxNode node, List<SyntaxChild> result)
        {
            var unit = node as CompilationUnitSyntax;
            var ns = node as BaseNamespaceDeclarationSyntax;
            var type = node as TypeDeclarationSyntax;
            var enumeration = node as EnumDeclarationSyntax;
            IEnumerable<UsingDirectiveSyntax> usings = unit != null ? unit.Usings : ns != null ? (IEnumerable<UsingDirectiveSyntax>)ns.Usings : new UsingDirectiveSyntax[0];
            foreach (var directive in usings)
                result.Add(new SyntaxChild(directive, "U", clean(directive.Name.ToString())));

            if (enumeration != null)
            {
                foreach (var member in enumeration.Members)
                    result.Add(new SyntaxChild(member, "V", member.Identifier.Text));
                return;
            }
            IEnumerable<MemberDeclarationSyntax> members = unit != null ? unit.Members : ns != null ? ns.Members : type != null ? type.Members : (IEnumerable<MemberDeclarationSyntax>)new MemberDeclarationSyntax[0];
            foreach (var member in members)
                addMember(member, result);
        }

        private static void addMember(MemberDeclarationSyntax member, List<SyntaxChild> result)
        {
            if (member is BaseNamespaceDeclarationSyntax)
                result.Add(new SyntaxChild(member, "N", clean(((BaseNamespaceDeclarationSyntax)member).Name.ToString())));
            else if (member is RecordDeclarationSyntax)
                result.Add(new SyntaxChild(member, ((RecordDeclarationSyntax)member).ClassOrStructKeyword.IsKind(SyntaxKind.StructKeyword) ? "S" : "C", ((RecordDeclarationSyntax)member).Identifier.Text));
            else if (member is ClassDeclarationSyntax)
                result.Add(new SyntaxChild(member, "C", ((ClassDeclarationSyntax)member).Identifier.Text));
            else if (member is StructDeclarationSyntax)
                result.Add(new SyntaxChild(member, "S", ((StructDeclarationSyntax)member).Identifier.Text));
            else if (member is InterfaceDeclarationSyntax)
                result.Add(new SyntaxChild(member, "I", ((InterfaceDeclarationSyntax)member).Identifier.Text));
            else if (member is EnumDeclarationSyntax)
                result.Add(new SyntaxChild(member, "E", ((EnumDeclarationSyntax)member).Identifier.Text));
            else if (member is DelegateDeclarationSyntax)
                result.Add(new SyntaxChild(member, "D", ((DelegateDeclarationSyntax)member).Identifier.Text));
            else if (member is MethodDeclarationSyntax)
                result.Add(new SyntaxChild(member, "F", ((MethodDeclarationSyntax)member).Identifier.Text));
            else if (member is ConstructorDeclarationSyntax)
                result.Add(new SyntaxChild(member, "F", ((ConstructorDeclarationSyntax)member).Identifier.Text));
            else if (member is DestructorDeclarationSyntax)
                result.Add(new SyntaxChild(member, "F", "~" + ((DestructorDeclarationSyntax)member).Identifier.Text));
            else if (member is OperatorDeclarationSyntax)
                result.Add(new SyntaxChild(member, "F", "operator " + ((OperatorDeclarationSyntax)member).OperatorToken.Text));
            else if (member is ConversionOperatorDeclarationSyntax)
            {
                var conversion = (ConversionOperatorDeclarationSyntax)member;
                result.Add(new SyntaxChild(member, "F", conversion.ImplicitOrExplicitKeyword.Text + " operator " + clean(conversion.Type.ToString())));
            }
            else if (member is EventDeclarationSyntax)
                result.Add(new SyntaxChild(member, "e", ((EventDeclarationSyntax)member).Identifier.Text));
            else if (member is PropertyDeclarationSyntax)
                result.Add(new SyntaxChild(member, "P", ((PropertyDeclarationSyntax)member).Identifier.Text));
            else if (member is IndexerDeclarationSyntax)
                result.Add(new SyntaxChild(member, "P", "this"));
            else if (member is BaseFieldDeclarationSyntax)
            {
                var field = (BaseFieldDeclarationSyntax)member;
                var category = member is EventFieldDeclarationSyntax ? "e" : "V";
                foreach (var variable in field.Declaration.Variables)
                    result.Add(new SyntaxChild(variable, category, variable.Identifier.Text));
            }
        }

        /// <summary>
        /// get accessors are g, set and init accessors s; an expression-bodied property has a
        /// getter, which is its expression.
        /// </summary>
        private static void addAccessors(SyntaxNode node, List<SyntaxChild> result)
        {
            var property = node as BasePropertyDeclarationSyntax;
            if (property == null || property is EventDeclarationSyntax)
                return;
            var name = node is IndexerDeclarationSyntax ? "this" : ((PropertyDeclarationSyntax)node).Identifier.Text;
            var expression = node is PropertyDeclarationSyntax ? ((PropertyDeclarationSyntax)node).ExpressionBody : ((IndexerDeclarationSyntax)node).ExpressionBody;
            if (expression != null)
                result.Add(new SyntaxChild(expression, "g", name));
            if (property.AccessorList == null)
                return;
            foreach (var accessor in property.AccessorList.Accessors)
            {
                if (accessor.IsKind(SyntaxKind.GetAccessorDeclaration))
                    result.Add(new SyntaxChild(accessor, "g", name));
                else if (accessor.IsKind(SyntaxKind.SetAccessorDeclaration) || accessor.IsKind(SyntaxKind.InitAccessorDeclaration))
                    result.Add(new SyntaxChild(accessor, "s", name));
            }
        }

        private static IEnumerable<ParameterSyntax> parameters(SyntaxNode node)
        {
            if (node is BaseMethodDeclarationSyntax)
                return ((BaseMethodDeclarationSyntax)node).ParameterList.Parameters;
            if (node is IndexerDeclarationSyntax)
                return ((IndexerDeclarationSyntax)node).ParameterList.Parameters;
            if (node is DelegateDeclarationSyntax)
                return ((DelegateDeclarationSyntax)node).ParameterList.Parameters;
            return new ParameterSyntax[0];
        }

        /// <summary>
        /// A field of one variable spans its whole declaration; a variable of several spans itself.
        /// </summary>
        private static SyntaxNode wholeNode(SyntaxNode node)
        {
            var variable = node as VariableDeclaratorSyntax;
            if (variable != null && ((VariableDeclarationSyntax)variable.Parent).Variables.Count == 1)
                return variable.Parent.Parent;
            return node;
        }

        /// <summary>
        /// Where the element starts after its attributes.
        /// </summary>
        private static int wholeStart(SyntaxNode whole)
        {
            var lists = AttributeLists(whole).Where(list => whole.Span.Contains(list.Span)).ToList();
            if (lists.Count == 0)
                return whole.SpanStart;
            return lists.Last().GetLastToken().GetNextToken().SpanStart;
        }

        /// <summary>
        /// The text inside the braces of a type, namespace, function, accessor or property. A
        /// file-scoped namespace's body runs from its ';' to its end.
        /// </summary>
        private static void body(SyntaxNode node, out int start, out int end)
        {
            SyntaxToken open = default(SyntaxToken), close = default(SyntaxToken);
            if (node is BaseTypeDeclarationSyntax)
            {
                open = ((BaseTypeDeclarationSyntax)node).OpenBraceToken;
                close = ((BaseTypeDeclarationSyntax)node).CloseBraceToken;
            }
            else if (node is NamespaceDeclarationSyntax)
            {
                open = ((NamespaceDeclarationSyntax)node).OpenBraceToken;
                close = ((NamespaceDeclarationSyntax)node).CloseBraceToken;
            }
            else if (node is FileScopedNamespaceDeclarationSyntax)
            {
                start = ((FileScopedNamespaceDeclarationSyntax)node).SemicolonToken.Span.End;
                end = node.Span.End;
                return;
            }
            else if (node is BaseMethodDeclarationSyntax && ((BaseMethodDeclarationSyntax)node).Body != null)
            {
                open = ((BaseMethodDeclarationSyntax)node).Body.OpenBraceToken;
                close = ((BaseMethodDeclarationSyntax)node).Body.CloseBraceToken;
            }
            else if (node is AccessorDeclarationSyntax && ((AccessorDeclarationSyntax)node).Body != null)
            {
                open = ((AccessorDeclarationSyntax)node).Body.OpenBraceToken;
                close = ((AccessorDeclarationSyntax)node).Body.CloseBraceToken;
            }
            else if (node is BasePropertyDeclarationSyntax && ((BasePropertyDeclarationSyntax)node).AccessorList != null)
            {
                open = ((BasePropertyDeclarationSyntax)node).AccessorList.OpenBraceToken;
                close = ((BasePropertyDeclarationSyntax)node).AccessorList.CloseBraceToken;
            }

            if (open.RawKind == 0 || open.IsMissing || close.IsMissing)
                throw CodeModelError.Create("The element has no body");
            start = open.Span.End;
            end = close.SpanStart;
        }

        /// <summary>
        /// Source text of a name without the white space and comments inside it.
        /// </summary>
        private static string clean(string name)
        {
            return new string(name.Where(ch => !char.IsWhiteSpace(ch)).ToArray());
        }
    }
}
