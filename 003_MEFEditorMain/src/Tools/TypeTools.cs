/*
 * Works out how a MEF import target type maps to item and metadata types by matching full names
 * against the System.Lazy<, IEnumerable<, ICollection< and System.Array< prefixes and resolving
 * the named generic arguments through an assembly. CreateImportInfo combines IsLazy, ResolveLazy
 * and CanImportMany; a type that cannot be found is logged as an error and makes the call return
 * null or false. The file also holds type and raw name lookups that try the runtime first, then
 * the assembly itself, then its references, and a finder for a parameterless constructor.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem;
using System;
using System.Collections.Generic;

namespace MEFEditor.Main.Tools
{
    internal class ImportTypeInfo : IImportTypeInfo
    {
        public bool IsItemLazy { get; private set; }

        public IType ItemType { get; private set; }

        public IType MetaDataType { get; private set; }

        public IType ImportType { get; private set; }

        public ImportTypeInfo(IType importType)
        {
            // Plain import: the item type is the import type itself, with no metadata type and no
            // laziness.
            ItemType = ImportType = importType;
        }
        
        public ImportTypeInfo(IType importType, IType itemType, IType metaType, bool isItemLazy)
        {
            ImportType = importType;
            ItemType = itemType;
            MetaDataType = metaType;
            IsItemLazy = isItemLazy;
        }
    }

    internal static class TypeTools
    {
        public static ImportTypeInfo CreateImportInfo(IType importType, IAssembly assembly, bool isManyImport)
        {
            IType itemType = null;
            IType metaType = null;
            // A lazy import is resolved directly whatever isManyImport says, e.g.
            // System.Lazy<Foo,IMeta> gives item Foo, metadata IMeta and lazy true.
            if (IsLazy(importType))
            {
                if (!ResolveLazy(importType, assembly, out itemType, out metaType))
                    return null;

                return new ImportTypeInfo(importType, itemType, metaType, true);
            }
            
            // When not a many-import, or no base type is collection-compatible, the type is
            // treated as a single plain import.
            if(!isManyImport || !CanImportMany(importType, assembly, out itemType))
                return new ImportTypeInfo(importType);
            
            bool lazyItems = false;
            // Items that are themselves lazy, e.g. IEnumerable<Lazy<Foo>>, resolve to item Foo
            // with lazy items; itemType is overwritten by the out parameter.
            if (IsLazy(itemType))
            {
                if (!ResolveLazy(itemType, assembly, out itemType, out metaType))
                    return null;

                lazyItems = true;
            }

            return new ImportTypeInfo(importType, itemType, metaType, lazyItems);
        }

        public static bool CanImportMany(IType itemsType, IAssembly assembly, out IType itemType)
        {
            string match = null;
            itemType = null;

            // The lambda stores each tested name in match before checking it, so on success match
            // holds the compatible base name.
            if(!itemsType.ForEachBaseType(
                (string f) => {return isImportManyCompatible(match = f);})) 
                return false;

            if(match == null)
                return false;

            // The first generic argument is the item name, e.g. IEnumerable<Foo> yields Foo.
            GenericInfo info = GenericInfo.Create(match);
            string qualifiedItem = info.Arguments[0];
            itemType = assembly.FindType(qualifiedItem);
            
            if(itemType == null)
                Log.Error("Cannot find ImportMany ItemType '{0}'", qualifiedItem);

            return itemType != null;
        }

        private static bool isImportManyCompatible(string fullname)
        {
            string[] compatibleHeads = new string[]{
                "System.Collections.Generic.IEnumerable<",
                "System.Collections.Generic.ICollection<",
                "System.Array<"
            };

            foreach (string head in compatibleHeads)
            {
                // Names no longer than the prefix are skipped, so a bare prefix never matches and
                // Substring cannot run past the end.
                if (fullname.Length <= head.Length)
                    continue;

                if (fullname.Substring(0, head.Length) == head)
                    return true;
            }

            return false;
        }

        public static bool IsLazy(IType type)
        {
            string lazyHead = "System.Lazy<";
            // Same length guard as the collection prefixes: the name must be strictly longer than
            // "System.Lazy<".
            if (lazyHead.Length >= type.FullName.Length)
                return false;
            
            return type.FullName.Substring(0, lazyHead.Length) == lazyHead;
        }

        public static bool ResolveLazy(IType lazy, IAssembly assembly, out IType itemType, out IType metadataType)
        {
            itemType = null;
            metadataType = null;
            if (!IsLazy(lazy))
                return false;

            string qualifiedItem = lazy.Generic(0);
            string qualifiedMeta = lazy.Generic(1);

            itemType = assembly.FindType(qualifiedItem);
            if (itemType == null)
            {
                Log.Error("Cannot find ItemType for '{0}'", qualifiedItem);
                return false;
            }

            // When Generic(1) yields null no metadata type is required and resolving the item
            // alone succeeds.
            if (qualifiedMeta == null)
                return true;
            
            metadataType = assembly.FindType(qualifiedMeta);
            if (metadataType == null)
            {
                Log.Error("Cannot find MetaDataType for '{0}'", qualifiedMeta);
                return false;
            }

            return true;
        }

        public static IType FindType(string fullname, IAssembly assembly, TypesManager manager)
        {
            // Search order is runtime, then the assembly without recursion, then each reference
            // without recursion; the first hit wins.
            IType type = AssemblyLoader.Runtime.FindType(fullname);
            if (type == null)
                type = assembly.NonRecursiveFindType(fullname);

            if(type == null && assembly.References != null)
            {
                foreach(IAssembly reference in assembly.References)
                {
                    type = reference.NonRecursiveFindType(fullname);
                    if (type != null)
                       return type;
                }
            }

            return type;
        }

        public static string GetRawname(string signature, IAssembly assembly)
        {
            // Runtime first, then the assembly itself; the loop checks rawname before each
            // reference, so it stops at the first non-null result.
            string rawname = AssemblyLoader.Runtime.GetRawname(signature);
            if (rawname == null)
                rawname = assembly.NonRecursiveGetRawname(signature);

            if(assembly.References != null)
            {
                foreach(IAssembly reference in assembly.References)
                {
                    if (rawname != null)
                        return rawname;

                    rawname = reference.GetRawname(signature);
                }
            }
            return rawname;
        }

        public static IMethodInfo GetParamLessCtor(IType type, bool isStaticCtor)
        {
            foreach (IMethodInfo ctor in type.Constructors)
            {
                // Both the static flag and IsConstructor must match and the parameter list must be
                // empty.
                if (
                    ctor.IsConstructor &&
                    ctor.IsStatic == isStaticCtor &&
                    ctor.ParametersInfo.Parameters.Length == 0)
                    return ctor;
            }
            return null;
        }
    }
}
