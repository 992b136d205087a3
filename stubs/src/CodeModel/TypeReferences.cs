// Stand-in for Visual Studio (not Visual Studio itself): type references of the code model
// (CodeTypeRef, and the elements that stand for base types), resolved with Roslyn.
using System;
using System.Collections;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudioStandIn
{
    internal static class TypeNames
    {
        /// <summary>
        /// Full name as the code model writes it: namespaces and containing types joined by '.',
        /// type arguments in &lt;&gt; separated by ',' without spaces, framework types by their
        /// .NET names (System.Int32, not int), arrays as Item[] or Item[,].
        /// </summary>
        internal static string Format(ITypeSymbol type)
        {
            var array = type as IArrayTypeSymbol;
            if (array != null)
                return Format(array.ElementType) + "[" + new string(',', array.Rank - 1) + "]";
            var pointer = type as IPointerTypeSymbol;
            if (pointer != null)
                return Format(pointer.PointedAtType) + "*";
            if (type.TypeKind == TypeKind.Dynamic)
                return "System.Object";
            var named = type as INamedTypeSymbol;
            if (named == null)
                return type.Name;
            if (named.IsTupleType && named.TupleUnderlyingType != null)
                named = named.TupleUnderlyingType;

            string container = "";
            if (named.ContainingType != null)
                container = Format(named.ContainingType) + ".";
            else if (named.ContainingNamespace != null && !named.ContainingNamespace.IsGlobalNamespace)
                container = named.ContainingNamespace.ToDisplayString() + ".";
            var name = container + named.Name;
            if (named.TypeArguments.Length > 0)
                name += "<" + string.Join(",", named.TypeArguments.Select(Format)) + ">";
            return name;
        }

        /// <summary>
        /// True when the type could not be resolved.
        /// </summary>
        internal static bool IsError(ITypeSymbol type)
        {
            if (type == null || type.TypeKind == TypeKind.Error)
                return true;
            var array = type as IArrayTypeSymbol;
            if (array != null)
                return IsError(array.ElementType);
            var named = type as INamedTypeSymbol;
            return named != null && named.TypeArguments.Any(IsError);
        }

        internal static vsCMTypeRef KindOf(ITypeSymbol type)
        {
            if (type == null || type.TypeKind == TypeKind.Error)
                return vsCMTypeRef.vsCMTypeRefOther;
            if (type is IArrayTypeSymbol)
                return vsCMTypeRef.vsCMTypeRefArray;
            if (type is IPointerTypeSymbol)
                return vsCMTypeRef.vsCMTypeRefPointer;
            switch (type.SpecialType)
            {
                case SpecialType.System_Void: return vsCMTypeRef.vsCMTypeRefVoid;
                case SpecialType.System_String: return vsCMTypeRef.vsCMTypeRefString;
                case SpecialType.System_Object: return vsCMTypeRef.vsCMTypeRefObject;
                case SpecialType.System_Byte: return vsCMTypeRef.vsCMTypeRefByte;
                case SpecialType.System_Char: return vsCMTypeRef.vsCMTypeRefChar;
                case SpecialType.System_Int16: return vsCMTypeRef.vsCMTypeRefShort;
                case SpecialType.System_Int32: return vsCMTypeRef.vsCMTypeRefInt;
                case SpecialType.System_Int64: return vsCMTypeRef.vsCMTypeRefLong;
                case SpecialType.System_Single: return vsCMTypeRef.vsCMTypeRefFloat;
                case SpecialType.System_Double: return vsCMTypeRef.vsCMTypeRefDouble;
                case SpecialType.System_Decimal: return vsCMTypeRef.vsCMTypeRefDecimal;
                case SpecialType.System_Boolean: return vsCMTypeRef.vsCMTypeRefBool;
            }
            return type.TypeKind == TypeKind.TypeParameter ? vsCMTypeRef.vsCMTypeRefOther : vsCMTypeRef.vsCMTypeRefCodeType;
        }
    }

    /// <summary>
    /// A type as a declaration writes it. A type that does not resolve keeps the text written in
    /// the source.
    /// </summary>
    internal class StandInCodeTypeRef : CodeTypeRef
    {
        private readonly ITypeSymbol _type;
        private readonly TypeSyntax _syntax;

        internal StandInCodeTypeRef(ITypeSymbol type, TypeSyntax syntax)
        {
            _type = type;
            _syntax = syntax;
        }

        public vsCMTypeRef TypeKind
        {
            get
            {
                if (_type is IArrayTypeSymbol || _syntax is ArrayTypeSyntax)
                    return vsCMTypeRef.vsCMTypeRefArray;
                return TypeNames.KindOf(_type);
            }
        }

        public CodeTypeRef ElementType
        {
            get
            {
                var array = _type as IArrayTypeSymbol;
                var syntax = _syntax as ArrayTypeSyntax;
                if (array == null && syntax == null)
                    return null;
                // int[][,] is an array of int[,]: the first rank specifier is the outer array's.
                TypeSyntax elementSyntax = null;
                if (syntax != null)
                    elementSyntax = syntax.RankSpecifiers.Count > 1 ? syntax.WithRankSpecifiers(syntax.RankSpecifiers.RemoveAt(0)) : syntax.ElementType;
                return new StandInCodeTypeRef(array == null ? null : array.ElementType, elementSyntax);
            }
            set { throw new NotImplementedException(); }
        }

        public string AsFullName
        {
            get
            {
                if (!TypeNames.IsError(_type))
                    return TypeNames.Format(_type);
                if (_syntax != null)
                    return _syntax.ToString();
                throw CodeModelError.Create("The type cannot be resolved");
            }
        }

        public int Rank
        {
            get
            {
                var array = _type as IArrayTypeSymbol;
                if (array != null)
                    return array.Rank;
                var syntax = _syntax as ArrayTypeSyntax;
                return syntax != null ? syntax.RankSpecifiers.First().Rank : 0;
            }
            set { throw new NotImplementedException(); }
        }
    }

    /// <summary>
    /// A base class or interface of a type, as the type's Bases and ImplementedInterfaces give it.
    /// It has a name and kind but no source position.
    /// </summary>
    internal class StandInTypeReference : CodeElement
    {
        private readonly ITypeSymbol _type;
        private readonly StandInProjectItem _item;

        internal StandInTypeReference(ITypeSymbol type, StandInProjectItem item)
        {
            _type = type;
            _item = item;
        }

        public string Name
        {
            get { return _type.Name; }
        }

        public string FullName
        {
            get { return TypeNames.IsError(_type) ? _type.ToDisplayString() : TypeNames.Format(_type); }
        }

        public ProjectItem ProjectItem
        {
            get { return _item; }
        }

        public vsCMElement Kind
        {
            get
            {
                switch (_type.TypeKind)
                {
                    case Microsoft.CodeAnalysis.TypeKind.Interface: return vsCMElement.vsCMElementInterface;
                    case Microsoft.CodeAnalysis.TypeKind.Struct: return vsCMElement.vsCMElementStruct;
                    case Microsoft.CodeAnalysis.TypeKind.Enum: return vsCMElement.vsCMElementEnum;
                    case Microsoft.CodeAnalysis.TypeKind.Delegate: return vsCMElement.vsCMElementDelegate;
                    default: return vsCMElement.vsCMElementClass;
                }
            }
        }

        public CodeElements Children
        {
            get { return new StandInCodeElements(new ArrayList()); }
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
            throw CodeModelError.Create("A referenced type has no position");
        }

        public TextPoint GetEndPoint(vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes)
        {
            throw CodeModelError.Create("A referenced type has no position");
        }
    }
}
