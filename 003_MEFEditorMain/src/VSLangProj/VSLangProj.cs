/*
 * Declares COM interop for the VSLangProj project model. A VSProject exposes its References
 * collection and, through Events, a ReferencesEvents source that raises ReferenceAdded and
 * ReferenceRemoved with the affected Reference. ComEventInterface binds ReferencesEvents to
 * ReferencesEvents_EventProvider, which the runtime instantiates with the COM source object when
 * events are used on it. The provider forwards each add or remove, with the event's name, to its
 * ComEventProvider base. To listen, a caller goes VSProject.Events, then ReferencesEvents, and
 * then attaches a delegate.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace VSLangProj
{
    [ComImport(), Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Reference
    {
        string Name { [DispId(5)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        string Path { [DispId(8)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        EnvDTE.Project SourceProject { [DispId(0x10)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport(), Guid("B8758EE4-0553-4BC9-8432-440449D35C14"), DefaultMember("Item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface References : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard IDispatch enumerator id. The custom marshaler turns the
        /// returned IEnumVARIANT into an IEnumerator, so foreach works over References. The new
        /// modifier lets this declaration carry the DispId and marshaler in place of the inherited
        /// IEnumerable member.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport(), Guid("2CFB826F-F6BF-480D-A546-95A0381CC411")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface VSProject
    {
        References References { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        VSProjectEvents Events { [DispId(12)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport(), Guid("F8B92546-F1A2-4066-92F6-FDF2E691A50C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface VSProjectEvents
    {
        ReferencesEvents ReferencesEvents { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Declared with the Guid of the library's _ReferencesEvents; the events are those of
    /// _dispReferencesEvents_Event, subscribed through ReferencesEvents_EventProvider to the
    /// object's _dispReferencesEvents connection point.
    /// </summary>
    [ComImport(), Guid("1CF40C9E-D548-4B45-AD0F-3D7843F62BBB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComEventInterface(typeof(_dispReferencesEvents), typeof(ReferencesEvents_EventProvider))]
    public interface ReferencesEvents
    {
        /// <summary>
        /// These event names must match the strings the provider passes to its base, and the
        /// _dispReferencesEvents methods.
        /// </summary>
        event _dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded;

        event _dispReferencesEvents_ReferenceRemovedEventHandler ReferenceRemoved;
    }

    [ComImport(), Guid("287EB27C-0F8B-4D2D-8E82-A9CA50B6766E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _dispReferencesEvents
    {
        /// <summary>
        /// DispIds 1 and 2 are the ids the COM source calls back with; they must match its outgoing
        /// interface.
        /// </summary>
        [DispId(1)]
        void ReferenceAdded([MarshalAs(UnmanagedType.Interface), In] Reference pReference);

        [DispId(2)]
        void ReferenceRemoved([MarshalAs(UnmanagedType.Interface), In] Reference pReference);
    }

    internal sealed class ReferencesEvents_EventProvider : EnvDTE.ComEventProvider<_dispReferencesEvents>, ReferencesEvents
    {
        /// <summary>
        /// The COM source object is handed unchanged to the base provider.
        /// </summary>
        public ReferencesEvents_EventProvider(object source)
            : base(source)
        {
        }

        public event _dispReferencesEvents_ReferenceAddedEventHandler ReferenceAdded
        {
            // The name string is the key the base class uses to pair this delegate with the
            // same-named callback.
            add { Combine("ReferenceAdded", value); }
            remove { Remove("ReferenceAdded", value); }
        }

        public event _dispReferencesEvents_ReferenceRemovedEventHandler ReferenceRemoved
        {
            add { Combine("ReferenceRemoved", value); }
            remove { Remove("ReferenceRemoved", value); }
        }
    }

    /// <summary>
    /// Both delegates mirror the _dispReferencesEvents method signatures and marshaling, so each
    /// handler receives the Reference as a COM interface.
    /// </summary>
    public delegate void _dispReferencesEvents_ReferenceAddedEventHandler([MarshalAs(UnmanagedType.Interface), In] Reference pReference);

    public delegate void _dispReferencesEvents_ReferenceRemovedEventHandler([MarshalAs(UnmanagedType.Interface), In] Reference pReference);
}
