using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VSLangProj
{
    /// <summary>
    /// Project reference as seen by the host; Path is the referenced assembly file.
    /// </summary>
    [ComImport(), Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386"), TypeIdentifier]
    public interface Reference
    {
        string Name { [DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        string Path { [DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// SourceProject points to the project behind a project-to-project reference.
        /// </summary>
        EnvDTE.Project SourceProject { [DispId(0x10)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport(), Guid("B8758EE4-0553-4BC9-8432-440449D35C14"), DefaultMember("Item"), TypeIdentifier]
    public interface References : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the COM enumerator member; the custom marshaler wraps the returned
        /// IEnumVARIANT so foreach works over it.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Handler signatures must stay as declared to bind to the host reference events.
    /// </summary>
    [TypeIdentifier("49a1950e-3e35-4595-8cb9-920c64c44d67", "VSLangProj._dispReferencesEvents_ReferenceAddedEventHandler")]
    public delegate void _dispReferencesEvents_ReferenceAddedEventHandler([MarshalAs(UnmanagedType.Interface), In] Reference pReference);

    [TypeIdentifier("49a1950e-3e35-4595-8cb9-920c64c44d67", "VSLangProj._dispReferencesEvents_ReferenceRemovedEventHandler")]
    public delegate void _dispReferencesEvents_ReferenceRemovedEventHandler([MarshalAs(UnmanagedType.Interface), In] Reference pReference);
}
