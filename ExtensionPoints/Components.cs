using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Composition information of a component type.
    /// </summary>
    public interface IComponentInfo
    {
        /// <summary>Imports of the component.</summary>
        IImport[] Imports { get; }
        /// <summary>Exports of the component's members.</summary>
        IExport[] Exports { get; }
        /// <summary>Exports of the component itself.</summary>
        IExport[] SelfExports { get; }
        /// <summary>Composition points of the component; never null.</summary>
        ICompositionPoint[] CompositionPoints { get; }
        /// <summary>The importing constructor, or null.</summary>
        IMethodInfo ImportingConstructor { get; }
    }

    /// <summary>
    /// An import of a component.
    /// </summary>
    public interface IImport
    {
        /// <summary>Contract of the import.</summary>
        string Contract { get; }
        /// <summary>Setter of the imported value, or null.</summary>
        IMethodInfo Setter { get; }
        /// <summary>Importing constructor taking the value, or null.</summary>
        IMethodInfo ImportCtor { get; }
        /// <summary>Whether many values are imported.</summary>
        bool AllowMany { get; }
        /// <summary>Whether the import may stay unsatisfied.</summary>
        bool AllowDefault { get; }
        /// <summary>Whether the import is needed to construct the component.</summary>
        bool IsPrerequisity { get; }
        /// <summary>Type information of the import.</summary>
        IImportTypeInfo ImportTypeInfo { get; }
    }

    /// <summary>
    /// An export of a component.
    /// </summary>
    public interface IExport
    {
        /// <summary>Contract of the export.</summary>
        string Contract { get; }
        /// <summary>Getter of the exported value, or null.</summary>
        IMethodInfo Getter { get; }
        /// <summary>Metadata of the export.</summary>
        IMetaExport Meta { get; }
    }

    /// <summary>
    /// Metadata of an export.
    /// </summary>
    public interface IMetaExport
    {
        /// <summary>Whether the key holds many values.</summary>
        bool IsMultiple(string key);
        /// <summary>Values by key.</summary>
        IDictionary<string, IEnumerable<IInstance>> Data { get; }
    }

    /// <summary>
    /// Type information of an import.
    /// </summary>
    public interface IImportTypeInfo
    {
        /// <summary>Type of the importing member.</summary>
        IType ImportType { get; }
        /// <summary>Type of an imported item.</summary>
        IType ItemType { get; }
        /// <summary>Metadata type, or null.</summary>
        IType MetaDataType { get; }
        /// <summary>Whether items are imported lazily.</summary>
        bool IsItemLazy { get; }
    }

    /// <summary>
    /// A composition point of a component.
    /// </summary>
    public interface ICompositionPoint
    {
        /// <summary>Method that makes the composition.</summary>
        IMethodInfo EntryMethod { get; }
        /// <summary>Arguments of the method.</summary>
        IInstance[] Arguments { get; }
        /// <summary>Whether it is marked explicitly (not a parameterless constructor).</summary>
        bool IsExplicit { get; }
    }
}
