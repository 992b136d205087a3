/*
 * Recognizes MEF components and reads their import, export and metadata attributes, either from
 * Visual Studio code model elements or from Mono.Cecil definitions. Attributes are matched by type
 * full name against fixed sets of names taken from attribute types. IsComponent decides whether a
 * type takes part in composition. The Get methods turn matching attributes into import and export
 * storages and gather all ExportMetadata attributes into one metadata storage, which is null when
 * there are none.
 */
namespace MEFEditor.Main.Tools
{
    using EnvDTE;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    internal static class ComponentTools
    {
        /// <summary>
        /// Full names of the attributes that mark an import; GetImports and the Cecil field
        /// overload match against these.
        /// </summary>
        public static readonly HashSet<string> ImportAttributes = new HashSet<string>()
        {
            typeof(ImportAttribute).FullName,
            typeof(ImportManyAttribute).FullName,
        };
        public static readonly HashSet<string> ExportAttributes = new HashSet<string>()
        {
            typeof(ExportAttribute).FullName,
        };
        /// <summary>
        /// Filled by the static constructor with five names: both import attributes, the importing
        /// constructor, the composition point and export. ExportMetadata is not among them, so
        /// metadata alone does not make a component.
        /// </summary>
        public static readonly HashSet<string> ComponentAttributes = new HashSet<string>();

        /// <summary>
        /// Static field initializers run before this body, so ImportingConstructor and
        /// CompositionPoint are already set even though they are declared below it.
        /// </summary>
        static ComponentTools()
        {
            ComponentAttributes.UnionWith(ImportAttributes);
            ComponentAttributes.Add(ImportingConstructor);
            ComponentAttributes.Add(CompositionPoint);
            ComponentAttributes.UnionWith(ExportAttributes);
        }

        public static readonly string ImportingConstructor = typeof(ImportingConstructorAttribute).FullName;
        public static readonly string CompositionPoint = typeof(CompositionPointAttribute).FullName;
        public static readonly string ExportMetadata = typeof(ExportMetadataAttribute).FullName;
        
        /// <summary>
        /// A type counts as a component when the type itself or any direct child element carries
        /// one of the ComponentAttributes; children of children are not searched. Anything that is
        /// not a type definition is rejected first.
        /// </summary>
        internal static bool IsComponent(this CodeElement el)
        {
            if (!el.IsTypeDefinition())
                return false;
            //checks also generic component definition and so on.
            if (checkAttribs(el))
                return true;
            foreach (CodeElement ceFun in el.Children)
                if (checkAttribs(ceFun))
                    return true;
            return false;
        }

        static bool checkAttribs(CodeElement el)
        {
            CodeElements attribs = el.GetAttributes();
            // Elements without attributes are not components.
            if (attribs == null)
                return false;
            foreach(CodeAttribute attrib in el.GetAttributes())
            {
                string attribFN = attrib.SafeFullname();
                if(attribFN == null)
                {
                    Log.Warning("Cannot read attribute type in {0}", el.FullName);
                    // An attribute whose name cannot be read is skipped; the attributes after it
                    // are still checked.
                    continue;
                }
                if (ComponentAttributes.Contains(attrib.FullName))
                    return true;
            }
            return false;
        }

        internal static ComponentModel.ICompositionProvider GetCompositionProvider(CodeFunction function)
        {
            // Returns a provider even when no attribute matches, with neither part set. A
            // composition point keeps its attribute, and an importing constructor keeps the
            // function itself; if an attribute repeats, the last one wins.
            ComponentModel.CompositionProvider provider = new ComponentModel.CompositionProvider();
            foreach (CodeAttribute attribute in function.Attributes)
            {
                string attribName = attribute.SafeFullname();
                if (attribName == CompositionPoint)
                    provider.CompositionPoint = new ComponentModel.CompPointStorage(attribute);
                else if (attribName == ImportingConstructor)
                    provider.ImportingCtor = new ComponentModel.ImportingCtorStorage(function);
            }
            return provider;
        }

        internal static void GetImports(CodeElement element, List<ComponentModel.ImpExpStorage> result)
        {
            string contextType = element.GetContextType();
            // Results are appended to the caller's list with the element's context type. An
            // attribute whose name cannot be read yields null, which is not in ImportAttributes,
            // so it is skipped.
            foreach (CodeAttribute attrib in element.GetAttributes())
                if (ImportAttributes.Contains(attrib.SafeFullname()))
                    result.Add(new MEFEditor.Main.ComponentModel.ImpStorage(attrib, contextType));
        }

        internal static void GetExports(CodeElement element, List<ComponentModel.ImpExpStorage> result, out ComponentModel.ExpMetaStorage metadata)
        {
            string contextType = element.GetContextType();
            List<CodeAttribute> metasAttribs = new List<CodeAttribute>();
            foreach (CodeAttribute attrib in element.GetAttributes())
            {
                string attribName = attrib.SafeFullname();
                if (attribName == null)
                    continue;
                // The export check and the metadata check are independent, and every
                // ExportMetadata on the element ends up in one ExpMetaStorage. Example: one Export
                // and two ExportMetadata give one ExpStorage and a metadata storage of two
                // attributes.
                if (ExportAttributes.Contains(attribName))
                    result.Add(new MEFEditor.Main.ComponentModel.ExpStorage(attrib, contextType));
                if (ExportMetadata == attribName)
                    metasAttribs.Add(attrib);
            }
            if (metasAttribs.Count == 0)
                metadata = null;
            else
                metadata = new ComponentModel.ExpMetaStorage(metasAttribs.ToArray());
        }
        
        internal static ComponentModel.ImpExpStorage[] GetExports(CodeElement element, out ComponentModel.ExpMetaStorage metadata)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            GetExports(element, retVal, out metadata);
            return retVal.ToArray();
        }
        
        internal static ComponentModel.ImpExpStorage[] GetImports(CodeElement element)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            GetImports(element, retVal);
            return retVal.ToArray();
        }

        /// <summary>
        /// Imports come before exports in the returned array.
        /// </summary>
        internal static ComponentModel.ImpExpStorage[] GetImportsExports(CodeElement element, out ComponentModel.ExpMetaStorage metadata)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            GetImports(element, retVal);
            GetExports(element, retVal, out metadata);
            return retVal.ToArray();
        }


        internal static ComponentModel.ImpExpStorage[] GetImportsExports(Mono.Cecil.FieldDefinition field, out ComponentModel.ExpMetaStorage metadata)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            // For a field, the context type is the field's declared type.
            string contextType = field.FieldType.FullName;
            List<Mono.Cecil.CustomAttribute> metasAttribs = new List<Mono.Cecil.CustomAttribute>();
            
            foreach (Mono.Cecil.CustomAttribute attrib in field.CustomAttributes)
            {
                string attribName = attrib.AttributeType.FullName;

                // Names are compared exactly, and the two sets share no name, so each attribute
                // adds at most one storage, in attribute order.
                if (ExportAttributes.Contains(attribName))
                    retVal.Add(new MEFEditor.Main.ComponentModel.ExpStorage(attrib, contextType));
                if (ImportAttributes.Contains(attribName))
                    retVal.Add(new MEFEditor.Main.ComponentModel.ImpStorage(attrib, contextType));
                if (attribName == ExportMetadata)
                    metasAttribs.Add(attrib);
            }
            if (metasAttribs.Count == 0)
                metadata = null;
            else
                metadata = new ComponentModel.ExpMetaStorage(metasAttribs.ToArray());
            return retVal.ToArray();
        }

        /// <summary>
        /// Every attribute in ComponentAttributes, including the import ones, yields an ExpStorage
        /// whose context type is the element's own full name.
        /// </summary>
        internal static ComponentModel.ImpExpStorage[] GetSelfExports(CodeElement el, out ComponentModel.ExpMetaStorage metadata)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            List<CodeAttribute> metasAttribs = new List<CodeAttribute>();

            CodeElements attribs = el.GetAttributes();
            // An element with no attributes gives an empty array and null metadata.
            if (attribs != null)
            {
                foreach (CodeAttribute attrib in attribs)
                {
                    string attribName = attrib.SafeFullname();
                    if (attribName == null)
                        continue;

                    if (ComponentAttributes.Contains(attribName))
                        retVal.Add(new MEFEditor.Main.ComponentModel.ExpStorage(attrib, el.FullName));
                    if (attribName == ExportMetadata)
                        metasAttribs.Add(attrib);
                }
            }
            if (metasAttribs.Count == 0)
                metadata = null;
            else
                metadata = new ComponentModel.ExpMetaStorage(metasAttribs.ToArray());
            return retVal.ToArray();
        }

        /// <summary>
        /// Same as the code model overload, but it reads the type's custom attributes and uses the
        /// type's full name as context type.
        /// </summary>
        internal static ComponentModel.ImpExpStorage[] GetSelfExports(Mono.Cecil.TypeDefinition definition, out ComponentModel.ExpMetaStorage metadata)
        {
            List<MEFEditor.Main.ComponentModel.ImpExpStorage> retVal = new List<MEFEditor.Main.ComponentModel.ImpExpStorage>();
            List<Mono.Cecil.CustomAttribute> metasAttribs = new List<Mono.Cecil.CustomAttribute>();

            foreach (Mono.Cecil.CustomAttribute attrib in definition.CustomAttributes)
            {
                string attribName = attrib.AttributeType.FullName;
                if (attribName == null)
                    continue;
                if (ComponentAttributes.Contains(attrib.AttributeType.FullName))
                    retVal.Add(new MEFEditor.Main.ComponentModel.ExpStorage(attrib, definition.FullName));
                if (attribName == ExportMetadata)
                    metasAttribs.Add(attrib);
            }
            if (metasAttribs.Count == 0)
                metadata = null;
            else
                metadata = new ComponentModel.ExpMetaStorage(metasAttribs.ToArray());
            return retVal.ToArray();
        }
    }
}
