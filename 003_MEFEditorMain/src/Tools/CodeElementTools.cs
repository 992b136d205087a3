using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;

namespace MEFEditor.Main.Tools
{
    /// <summary>
    /// Reads the facts the type system needs from code-model elements, whatever their kind.
    /// </summary>
    internal static class CodeElementTools
    {
        /// <summary>
        /// Classes, structs, interfaces and enums define types.
        /// </summary>
        public static bool IsTypeDefinition(this CodeElement element)
        {
            switch (element.Kind)
            {
                case vsCMElement.vsCMElementClass:
                case vsCMElement.vsCMElementStruct:
                case vsCMElement.vsCMElementInterface:
                case vsCMElement.vsCMElementEnum:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Full name of the element, or null when the code model cannot give it (for example when
        /// the source is not complete).
        /// </summary>
        public static string SafeFullname(this CodeElement element)
        {
            try
            {
                return element.FullName;
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Full name of the attribute type, or null when the code model cannot resolve it.
        /// </summary>
        public static string SafeFullname(this CodeAttribute attribute)
        {
            try
            {
                return attribute.FullName;
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Attributes of a type, member or parameter; null for kinds that cannot have attributes.
        /// </summary>
        public static CodeElements GetAttributes(this CodeElement element)
        {
            switch (element.Kind)
            {
                case vsCMElement.vsCMElementClass:
                    return ((CodeClass)element).Attributes;
                case vsCMElement.vsCMElementStruct:
                    return ((CodeStruct)element).Attributes;
                case vsCMElement.vsCMElementInterface:
                    return ((CodeInterface)element).Attributes;
                case vsCMElement.vsCMElementEnum:
                    return ((CodeEnum)element).Attributes;
                case vsCMElement.vsCMElementFunction:
                    return ((CodeFunction)element).Attributes;
                case vsCMElement.vsCMElementVariable:
                    return ((CodeVariable)element).Attributes;
                case vsCMElement.vsCMElementProperty:
                    return ((CodeProperty)element).Attributes;
                case vsCMElement.vsCMElementParameter:
                    return ((CodeParameter)element).Attributes;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The contract a member exports or imports by default: the type of the field, property or
        /// parameter, or the return type of a method.
        /// </summary>
        public static string GetContextType(this CodeElement element)
        {
            return element.ResolveType();
        }

        /// <summary>
        /// Full name, as the type system writes it, of the type of a field, property or parameter
        /// or of the return type of a method. Null when the element has no type or it cannot be
        /// resolved.
        /// </summary>
        public static string ResolveType(this CodeElement element)
        {
            CodeTypeRef typeRef;
            switch (element.Kind)
            {
                case vsCMElement.vsCMElementFunction:
                    var function = (CodeFunction)element;
                    // Constructors return nothing, whatever the code model says about them.
                    if (function.FunctionKind == vsCMFunction.vsCMFunctionConstructor)
                        return "System.Void";
                    typeRef = function.Type;
                    break;
                case vsCMElement.vsCMElementVariable:
                    typeRef = ((CodeVariable)element).Type;
                    break;
                case vsCMElement.vsCMElementProperty:
                    typeRef = ((CodeProperty)element).Type;
                    break;
                case vsCMElement.vsCMElementParameter:
                    typeRef = ((CodeParameter)element).Type;
                    break;
                default:
                    return null;
            }
            return getTypeName(typeRef);
        }

        /// <summary>
        /// Arrays become System.Array&lt;ItemType,Rank&gt;, the form of the runtime array definition,
        /// and void becomes System.Void; other types keep their full name.
        /// </summary>
        private static string getTypeName(CodeTypeRef typeRef)
        {
            if (typeRef == null)
                return null;

            switch (typeRef.TypeKind)
            {
                case vsCMTypeRef.vsCMTypeRefVoid:
                    return "System.Void";
                case vsCMTypeRef.vsCMTypeRefArray:
                    var itemType = getTypeName(typeRef.ElementType);
                    if (itemType == null)
                        return null;
                    return string.Format("System.Array<{0},{1}>", itemType, typeRef.Rank);
                default:
                    try
                    {
                        return typeRef.AsFullName;
                    }
                    catch (COMException)
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// A property is automatic when none of its accessors has a body.
        /// </summary>
        public static bool IsAutoProperty(this CodeProperty property)
        {
            var accessors = new[] { property.Getter, property.Setter }.Where(accessor => accessor != null).ToArray();
            if (accessors.Length == 0)
                return false;

            foreach (CodeElement accessor in accessors)
            {
                var start = accessor.GetStartPoint(vsCMPart.vsCMPartWhole);
                var text = start.CreateEditPoint().GetText(accessor.GetEndPoint(vsCMPart.vsCMPartWhole));
                if (text.Contains("{") || text.Contains("=>"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Base classes and implemented interfaces of a type, or null for kinds that have none.
        /// </summary>
        public static IEnumerable<CodeElement> Ancestors(this CodeElement element)
        {
            switch (element.Kind)
            {
                case vsCMElement.vsCMElementClass:
                    var codeClass = (CodeClass)element;
                    return codeClass.Bases.Cast<CodeElement>().Concat(codeClass.ImplementedInterfaces.Cast<CodeElement>());
                case vsCMElement.vsCMElementStruct:
                    return ((CodeStruct)element).ImplementedInterfaces.Cast<CodeElement>();
                case vsCMElement.vsCMElementInterface:
                    return ((CodeInterface)element).Bases.Cast<CodeElement>();
                default:
                    return null;
            }
        }

        /// <summary>
        /// True for static classes.
        /// </summary>
        public static bool Shared(this CodeElement element)
        {
            var codeClass = element as CodeClass2;
            return codeClass != null && codeClass.IsShared;
        }
    }
}
