// Stand-in for Visual Studio (not Visual Studio itself): the code elements of a C# file (using
// directives, namespaces, classes, structs, interfaces, enums, delegates, functions, properties,
// variables, events, parameters and attributes) over Roslyn syntax and semantic models.
using System;
using System.Collections;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudioStandIn
{
    /// <summary>
    /// What every element has. Each member reads the element's declaration in the current text
    /// and throws the code model's COMException when it is gone.
    /// </summary>
    internal abstract class StandInCodeElement : CodeElement
    {
        private readonly ElementIdentity _identity;
        private SyntaxNode _node;
        private int _version = -1;

        protected StandInCodeElement(ElementIdentity identity)
        {
            _identity = identity;
        }

        internal string Key
        {
            get { return _identity.Key; }
        }

        internal StandInCodeElement ParentElement
        {
            get { return _identity.Parent; }
        }

        protected StandInFileCodeModel Model
        {
            get { return _identity.Model; }
        }

        protected string Category
        {
            get { return _identity.Category; }
        }

        /// <summary>
        /// The declaration in the current text.
        /// </summary>
        internal SyntaxNode Node
        {
            get
            {
                var parentNode = ParentElement == null ? Model.Root : ParentElement.Node;
                if (_version == Model.Buffer.Version)
                    return _node;

                int ordinal = 0;
                foreach (var child in Syntax.Children(_identity.List, parentNode))
                {
                    if (child.Category != _identity.Category || child.Name != _identity.Name)
                        continue;
                    if (ordinal++ == _identity.Ordinal)
                    {
                        _node = child.Node;
                        _version = Model.Buffer.Version;
                        return _node;
                    }
                }
                throw CodeModelError.Create("The element is no longer in the source");
            }
        }

        public string Name
        {
            get
            {
                checkAlive();
                return _identity.Name;
            }
            // Setting the name throws NotImplementedException in this stub, as does every setter
            // in these element classes, whereas Visual Studio's code model applies such
            // assignments to the source, for example renaming the declaration when Name is set.
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The full name of the namespace or type holding the element, '.', and its name.
        /// </summary>
        public virtual string FullName
        {
            get { return Syntax.Join(Syntax.ContainerName(Node), _identity.Name); }
        }

        public ProjectItem ProjectItem
        {
            get { return Model.Item; }
        }

        public abstract vsCMElement Kind { get; }

        public virtual CodeElements Children
        {
            get
            {
                checkAlive();
                return new StandInCodeElements(new ArrayList());
            }
        }

        public string Language
        {
            get { return CodeModelLanguageConstants.vsCMLanguageCSharp; }
        }

        public TextPoint StartPoint
        {
            get { return GetStartPoint(); }
        }

        public TextPoint EndPoint
        {
            get { return GetEndPoint(); }
        }

        public TextPoint GetStartPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes)
        {
            int start, end;
            Syntax.Part(Node, Part, out start, out end);
            return new StandInTextPoint(Model.Buffer, start);
        }

        public TextPoint GetEndPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes)
        {
            int start, end;
            Syntax.Part(Node, Part, out start, out end);
            return new StandInTextPoint(Model.Buffer, end);
        }

        /// <summary>
        /// The attributes of the element.
        /// </summary>
        public CodeElements Attributes
        {
            get { return Model.List(this, ListKind.Attributes); }
        }

        public override string ToString()
        {
            return _identity.Key;
        }

        /// <summary>
        /// Throws when the declaration is gone.
        /// </summary>
        private void checkAlive()
        {
            if (Node == null)
                throw CodeModelError.Create("The element is no longer in the source");
        }

        /// <summary>
        /// The symbol the declaration declares.
        /// </summary>
        protected ISymbol DeclaredSymbol
        {
            get { return Model.SemanticModel.GetDeclaredSymbol(Node); }
        }

        protected CodeTypeRef TypeRef(ITypeSymbol type, TypeSyntax syntax)
        {
            return new StandInCodeTypeRef(type, syntax);
        }

        protected SyntaxTokenList Modifiers
        {
            get { return Syntax.Modifiers(Node); }
        }

        protected bool HasModifier(SyntaxKind kind)
        {
            return Syntax.Has(Modifiers, kind);
        }

        /// <summary>
        /// The access of a member or type, as written or by default.
        /// </summary>
        public vsCMAccess Access
        {
            get { return AccessOf(); }
        }

        protected virtual vsCMAccess AccessOf()
        {
            return Syntax.Access(Modifiers, Syntax.DefaultAccess(Node));
        }
    }

    internal class StandInCodeImport : StandInCodeElement, CodeImport
    {
        internal StandInCodeImport(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementImportStmt; }
        }

        public override string FullName
        {
            get { return Name; }
        }

        /// <summary>
        /// The namespace, or for an alias or static using the type, the directive names.
        /// </summary>
        public string Namespace
        {
            get { return Name; }
            set { throw new NotImplementedException(); }
        }
    }

    internal class StandInCodeNamespace : StandInCodeElement, CodeNamespace
    {
        internal StandInCodeNamespace(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementNamespace; }
        }

        public override string FullName
        {
            get { return Syntax.NamespaceFullName((BaseNamespaceDeclarationSyntax)Node); }
        }

        /// <summary>
        /// Using directives, namespaces and types.
        /// </summary>
        public override CodeElements Children
        {
            get { return Model.List(this, ListKind.Members); }
        }
    }

    /// <summary>
    /// What classes, structs, interfaces, enums and delegates have.
    /// </summary>
    internal abstract class StandInCodeType : StandInCodeElement
    {
        protected StandInCodeType(ElementIdentity identity)
            : base(identity)
        {
        }

        public override string FullName
        {
            get { return Syntax.TypeFullName(Node); }
        }

        public override CodeElements Children
        {
            get { return Model.List(this, ListKind.Members); }
        }

        protected INamedTypeSymbol Symbol
        {
            get { return (INamedTypeSymbol)DeclaredSymbol; }
        }

        protected CodeElements TypeList(params ITypeSymbol[] types)
        {
            return new StandInCodeElements(new ArrayList(types.Where(type => type != null).Select(type => new StandInTypeReference(type, Model.Item)).ToArray()));
        }
    }

    internal class StandInCodeClass : StandInCodeType, CodeClass2
    {
        internal StandInCodeClass(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementClass; }
        }

        /// <summary>
        /// The base class; System.Object when none is written.
        /// </summary>
        public CodeElements Bases
        {
            get { return TypeList(Symbol.BaseType); }
        }

        public CodeElements ImplementedInterfaces
        {
            get { return TypeList(Symbol.Interfaces.ToArray()); }
        }

        public vsCMClassKind ClassKind
        {
            get { return HasModifier(SyntaxKind.PartialKeyword) ? vsCMClassKind.vsCMClassKindPartialClass : vsCMClassKind.vsCMClassKindMainClass; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Every declaration of the class in the project's files; the class alone when it is not
        /// partial.
        /// </summary>
        public CodeElements Parts
        {
            get
            {
                if (ClassKind != vsCMClassKind.vsCMClassKindPartialClass)
                    return new StandInCodeElements(new ArrayList { this });
                var fullName = FullName;
                var parts = new ArrayList();
                foreach (var item in Model.Item.Project.StandInItems.AllFiles())
                    collectParts(((StandInFileCodeModel)item.FileCodeModel).List(null, ListKind.Members, "NC"), fullName, parts);
                return new StandInCodeElements(parts);
            }
        }

        public bool IsShared
        {
            get { return HasModifier(SyntaxKind.StaticKeyword); }
            set { throw new NotImplementedException(); }
        }

        private static void collectParts(CodeElements elements, string fullName, ArrayList parts)
        {
            foreach (StandInCodeElement element in elements)
            {
                if (element is StandInCodeClass && element.FullName == fullName)
                    parts.Add(element);
                else if (element is StandInCodeNamespace || (element is StandInCodeClass && fullName.StartsWith(element.FullName + ".")))
                    collectParts(element.Children, fullName, parts);
            }
        }
    }

    internal class StandInCodeStruct : StandInCodeType, CodeStruct
    {
        internal StandInCodeStruct(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementStruct; }
        }

        public CodeElements ImplementedInterfaces
        {
            get { return TypeList(Symbol.Interfaces.ToArray()); }
        }
    }

    internal class StandInCodeInterface : StandInCodeType, CodeInterface
    {
        internal StandInCodeInterface(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementInterface; }
        }

        /// <summary>
        /// The interfaces this one extends.
        /// </summary>
        public CodeElements Bases
        {
            get { return TypeList(Symbol.Interfaces.ToArray()); }
        }
    }

    internal class StandInCodeEnum : StandInCodeType, CodeEnum
    {
        internal StandInCodeEnum(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementEnum; }
        }
    }

    /// <summary>
    /// This stub implements no delegate interface beyond CodeElement, so a cast to CodeDelegate
    /// fails here, unlike Visual Studio, whose delegate elements can be used as CodeDelegate.
    /// </summary>
    internal class StandInCodeDelegate : StandInCodeType
    {
        internal StandInCodeDelegate(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementDelegate; }
        }

        public override CodeElements Children
        {
            get { return Model.List(this, ListKind.Parameters); }
        }
    }

    /// <summary>
    /// Methods, constructors, destructors, operators and property accessors. An accessor has the
    /// name of its property, and the property's modifiers unless it has its own access.
    /// </summary>
    internal class StandInCodeFunction : StandInCodeElement, CodeFunction2
    {
        internal StandInCodeFunction(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementFunction; }
        }

        private bool isAccessor
        {
            get { return Category != "F"; }
        }

        private StandInCodeProperty property
        {
            get { return (StandInCodeProperty)ParentElement; }
        }

        public override string FullName
        {
            get { return isAccessor ? property.FullName : base.FullName; }
        }

        public override CodeElements Children
        {
            get { return Parameters; }
        }

        /// <summary>
        /// The type, or for an accessor the property, that holds the function.
        /// </summary>
        public object Parent
        {
            get { return ParentElement; }
        }

        public vsCMFunction FunctionKind
        {
            get
            {
                var node = Node;
                if (Category == "g")
                    return vsCMFunction.vsCMFunctionPropertyGet;
                if (Category == "s")
                    return vsCMFunction.vsCMFunctionPropertySet;
                if (node is ConstructorDeclarationSyntax)
                    return vsCMFunction.vsCMFunctionConstructor;
                if (node is DestructorDeclarationSyntax)
                    return vsCMFunction.vsCMFunctionDestructor;
                if (node is OperatorDeclarationSyntax || node is ConversionOperatorDeclarationSyntax)
                    return vsCMFunction.vsCMFunctionOperator;
                return vsCMFunction.vsCMFunctionFunction;
            }
        }

        /// <summary>
        /// The return type: the declaring type for a constructor, the property type for a getter,
        /// void for a setter or destructor.
        /// </summary>
        public CodeTypeRef Type
        {
            get
            {
                var node = Node;
                if (Category == "g")
                    return property.Type;
                var model = Model.SemanticModel;
                if (Category == "s" || node is DestructorDeclarationSyntax)
                    return TypeRef(model.Compilation.GetSpecialType(SpecialType.System_Void), null);
                var method = (IMethodSymbol)model.GetDeclaredSymbol(node);
                if (node is ConstructorDeclarationSyntax)
                    return TypeRef(method == null ? null : method.ContainingType, null);
                var syntax = node is MethodDeclarationSyntax ? ((MethodDeclarationSyntax)node).ReturnType
                    : node is OperatorDeclarationSyntax ? ((OperatorDeclarationSyntax)node).ReturnType
                    : ((ConversionOperatorDeclarationSyntax)node).Type;
                return TypeRef(method == null ? null : method.ReturnType, syntax);
            }
        }

        public CodeElements Parameters
        {
            get { return Model.List(this, ListKind.Parameters); }
        }

        public bool IsShared
        {
            get { return isAccessor ? property.IsShared : HasModifier(SyntaxKind.StaticKeyword) || Node is OperatorDeclarationSyntax || Node is ConversionOperatorDeclarationSyntax; }
        }

        /// <summary>
        /// True for abstract functions and for interface functions without a body.
        /// </summary>
        public bool MustImplement
        {
            get
            {
                if (isAccessor)
                    return property.MustImplement;
                var method = (BaseMethodDeclarationSyntax)Node;
                return HasModifier(SyntaxKind.AbstractKeyword)
                    || (method.Parent is InterfaceDeclarationSyntax && method.Body == null && method.ExpressionBody == null);
            }
            set { throw new NotImplementedException(); }
        }

        public bool CanOverride
        {
            get { return isAccessor ? property.CanOverride : Overrides.CanOverride(Node); }
        }

        public vsCMOverrideKind OverrideKind
        {
            get { return isAccessor ? property.OverrideKind : Overrides.OverrideKind(Node); }
            set { throw new NotImplementedException(); }
        }

        protected override vsCMAccess AccessOf()
        {
            if (isAccessor)
                return Syntax.Access(Node is AccessorDeclarationSyntax ? Modifiers : default(SyntaxTokenList), property.Access);
            var node = Node;
            if (node is ConstructorDeclarationSyntax && HasModifier(SyntaxKind.StaticKeyword))
                return vsCMAccess.vsCMAccessPrivate;
            return base.AccessOf();
        }
    }

    /// <summary>
    /// Properties and indexers (named "this").
    /// </summary>
    internal class StandInCodeProperty : StandInCodeElement, CodeProperty2
    {
        internal StandInCodeProperty(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementProperty; }
        }

        public CodeTypeRef Type
        {
            get
            {
                var node = (BasePropertyDeclarationSyntax)Node;
                var symbol = DeclaredSymbol as IPropertySymbol;
                return TypeRef(symbol == null ? null : symbol.Type, node.Type);
            }
        }

        public CodeFunction Getter
        {
            get { return accessor("g"); }
        }

        public CodeFunction Setter
        {
            get { return accessor("s"); }
        }

        internal bool IsShared
        {
            get { return HasModifier(SyntaxKind.StaticKeyword); }
        }

        internal bool MustImplement
        {
            get { return HasModifier(SyntaxKind.AbstractKeyword) || (Node.Parent is InterfaceDeclarationSyntax && !hasAccessorBody()); }
        }

        internal bool CanOverride
        {
            get { return Overrides.CanOverride(Node); }
        }

        internal vsCMOverrideKind OverrideKind
        {
            get { return Overrides.OverrideKind(Node); }
        }

        private CodeFunction accessor(string category)
        {
            return Model.List(this, ListKind.Accessors, category).Cast<CodeFunction>().FirstOrDefault();
        }

        private bool hasAccessorBody()
        {
            var node = (BasePropertyDeclarationSyntax)Node;
            if (node.AccessorList == null)
                return true;
            return node.AccessorList.Accessors.Any(accessor => accessor.Body != null || accessor.ExpressionBody != null);
        }
    }

    /// <summary>
    /// Fields, one element per declared variable, and enum values.
    /// </summary>
    internal class StandInCodeVariable : StandInCodeElement, CodeVariable
    {
        internal StandInCodeVariable(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementVariable; }
        }

        /// <summary>
        /// The text of the initialiser (for an enum value, of its value), or null.
        /// </summary>
        public object InitExpression
        {
            get
            {
                var node = Node;
                var initializer = node is VariableDeclaratorSyntax ? ((VariableDeclaratorSyntax)node).Initializer : ((EnumMemberDeclarationSyntax)node).EqualsValue;
                return initializer == null ? null : initializer.Value.ToString();
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The field's type; for an enum value, the enum.
        /// </summary>
        public CodeTypeRef Type
        {
            get
            {
                var node = Node;
                var symbol = DeclaredSymbol as IFieldSymbol;
                var syntax = node is VariableDeclaratorSyntax ? ((VariableDeclarationSyntax)node.Parent).Type : null;
                return TypeRef(symbol == null ? null : symbol.Type, syntax);
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Static fields, constants and enum values.
        /// </summary>
        public bool IsShared
        {
            get { return Node is EnumMemberDeclarationSyntax || HasModifier(SyntaxKind.StaticKeyword) || HasModifier(SyntaxKind.ConstKeyword); }
            set { throw new NotImplementedException(); }
        }
    }

    /// <summary>
    /// This stub implements no event interface beyond CodeElement, so a cast to CodeEvent fails
    /// here, unlike Visual Studio, whose event elements can be used as CodeEvent.
    /// </summary>
    internal class StandInCodeEvent : StandInCodeElement
    {
        internal StandInCodeEvent(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementEvent; }
        }
    }

    internal class StandInCodeParameter : StandInCodeElement, CodeParameter2
    {
        internal StandInCodeParameter(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementParameter; }
        }

        /// <summary>
        /// A parameter's full name is its name.
        /// </summary>
        public override string FullName
        {
            get { return Name; }
        }

        public CodeTypeRef Type
        {
            get
            {
                var node = (ParameterSyntax)Node;
                var symbol = DeclaredSymbol as IParameterSymbol;
                return TypeRef(symbol == null ? null : symbol.Type, node.Type);
            }
        }

        public vsCMParameterKind ParameterKind
        {
            get
            {
                var node = (ParameterSyntax)Node;
                var kind = vsCMParameterKind.vsCMParameterKindNone;
                if (Syntax.Has(node.Modifiers, SyntaxKind.RefKeyword))
                    kind |= vsCMParameterKind.vsCMParameterKindRef;
                if (Syntax.Has(node.Modifiers, SyntaxKind.OutKeyword))
                    kind |= vsCMParameterKind.vsCMParameterKindOut;
                if (Syntax.Has(node.Modifiers, SyntaxKind.InKeyword))
                    kind |= vsCMParameterKind.vsCMParameterKindIn;
                if (Syntax.Has(node.Modifiers, SyntaxKind.ParamsKeyword))
                    kind |= vsCMParameterKind.vsCMParameterKindParamArray;
                if (node.Default != null)
                    kind |= vsCMParameterKind.vsCMParameterKindOptional;
                return kind;
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The text of the default value, or null.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                var node = (ParameterSyntax)Node;
                return node.Default == null ? null : node.Default.Value.ToString();
            }
            set { throw new NotImplementedException(); }
        }
    }

    internal class StandInCodeAttribute : StandInCodeElement, CodeAttribute2
    {
        internal StandInCodeAttribute(ElementIdentity identity)
            : base(identity)
        {
        }

        public override vsCMElement Kind
        {
            get { return vsCMElement.vsCMElementAttribute; }
        }

        /// <summary>
        /// The attribute class, e.g. System.ComponentModel.Composition.ExportAttribute; the name
        /// as written when it does not resolve.
        /// </summary>
        public override string FullName
        {
            get
            {
                var node = Node;
                var type = Model.SemanticModel.GetTypeInfo(node).Type;
                return TypeNames.IsError(type) ? Name : TypeNames.Format(type);
            }
        }

        /// <summary>
        /// The element the attribute is applied to.
        /// </summary>
        public object Parent
        {
            get { return ParentElement; }
        }
    }

    /// <summary>
    /// Override facts of methods and properties.
    /// </summary>
    internal static class Overrides
    {
        /// <summary>
        /// Virtual, abstract and not sealed overriding members, and interface members.
        /// </summary>
        internal static bool CanOverride(SyntaxNode node)
        {
            var modifiers = Syntax.Modifiers(node);
            if (node.Parent is InterfaceDeclarationSyntax)
                return !Syntax.Has(modifiers, SyntaxKind.StaticKeyword);
            return (Syntax.Has(modifiers, SyntaxKind.VirtualKeyword) || Syntax.Has(modifiers, SyntaxKind.AbstractKeyword) || Syntax.Has(modifiers, SyntaxKind.OverrideKeyword))
                && !Syntax.Has(modifiers, SyntaxKind.SealedKeyword);
        }

        internal static vsCMOverrideKind OverrideKind(SyntaxNode node)
        {
            var modifiers = Syntax.Modifiers(node);
            var kind = vsCMOverrideKind.vsCMOverrideKindNone;
            if (Syntax.Has(modifiers, SyntaxKind.AbstractKeyword))
                kind |= vsCMOverrideKind.vsCMOverrideKindAbstract;
            if (Syntax.Has(modifiers, SyntaxKind.VirtualKeyword))
                kind |= vsCMOverrideKind.vsCMOverrideKindVirtual;
            if (Syntax.Has(modifiers, SyntaxKind.OverrideKeyword))
                kind |= vsCMOverrideKind.vsCMOverrideKindOverride;
            if (Syntax.Has(modifiers, SyntaxKind.NewKeyword))
                kind |= vsCMOverrideKind.vsCMOverrideKindNew;
            if (Syntax.Has(modifiers, SyntaxKind.SealedKeyword))
                kind |= vsCMOverrideKind.vsCMOverrideKindSealed;
            return kind;
        }
    }
}
