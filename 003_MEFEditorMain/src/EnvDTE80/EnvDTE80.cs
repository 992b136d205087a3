/*
 * Declares IDispatch COM interop types for the Visual Studio EnvDTE80 automation library. Most
 * interfaces here derive from their EnvDTE counterpart and add only the members declared, each
 * reached by its DispId. These extended members cover class kind and parts, override kind,
 * parameter kind and default value, import namespaces and project-item events. The three enums
 * hold single-bit values next to a zero or base entry, so the model's kinds can be tested bit by
 * bit.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace EnvDTE80
{
    /// <summary>
    /// The project's own interop declaration: the Guid must match the COM interface exactly, and
    /// DispIds must stay as declared, or late-bound calls hit the wrong member.
    /// </summary>
    [ComImport(), DefaultMember("Name"), Guid("80F4779B-835D-4873-8356-2F34A759A514")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeAttributeArgument
    {
        string Name { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: MarshalAs(UnmanagedType.BStr)] set; }

        string Value { [DispId(200)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(200)] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// CodeAttribute2 declares no members of its own, so casting an RCW to it only checks that the
    /// COM object answers to this Guid.
    /// </summary>
    [ComImport(), Guid("35187E2A-E5F6-4F89-A4CE-DA254640855B"), DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeAttribute2 : EnvDTE.CodeAttribute
    {
    }

    [ComImport(), Guid("33770C02-21B7-4224-A577-6877BDBA60EA"), DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeProperty2 : EnvDTE.CodeProperty
    {
    }

    /// <summary>
    /// ProjectItemsEvents covers the items of every project, where Events.SolutionItemsEvents only
    /// covers the solution's own items.
    /// </summary>
    [ComImport(), Guid("BED31E8C-F845-4397-AF13-6B82A6996C0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Events2 : EnvDTE.Events
    {
        EnvDTE.ProjectItemsEvents ProjectItemsEvents { [DispId(400)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport(), Guid("295ADCD4-B052-49EE-934E-C6B36862A7C6"), DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeClass2 : EnvDTE.CodeClass
    {
        /// <summary>
        /// The getter and setter share DispId 200, as IDispatch property get and put do.
        /// </summary>
        vsCMClassKind ClassKind { [DispId(200)] get; [DispId(200)] set; }

        /// <summary>
        /// The returned COM interface pointer is wrapped as an EnvDTE.CodeElements collection.
        /// </summary>
        EnvDTE.CodeElements Parts { [DispId(206)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        bool IsShared { [DispId(210)] get; [DispId(210)] set; }
    }

    [ComImport(), DefaultMember("Name"), Guid("7E20CD35-8689-466D-8EA0-A863B7EA5DB9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeFunction2 : EnvDTE.CodeFunction
    {
        bool MustImplement { [DispId(41)] get; [DispId(41)] set; }

        vsCMOverrideKind OverrideKind { [DispId(201)] get; [DispId(201)] set; }
    }

    [ComImport(), Guid("0C9A256E-0FF9-4D4A-88E6-304ACF78225F"), DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeImport : EnvDTE.CodeElement
    {
        /// <summary>
        /// Marshaled as a BSTR both ways, so a null or empty string reaches the COM object as such.
        /// </summary>
        string Namespace { [DispId(201)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(201)] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    [ComImport(), Guid("35CD9E36-7C96-4429-968F-C0C350CB1A47"), DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeParameter2 : EnvDTE.CodeParameter
    {
        vsCMParameterKind ParameterKind { [DispId(200)] get; [DispId(200)] set; }

        string DefaultValue { [DispId(201)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(201)] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Each value is one bit, so a combined value like 6 splits uniquely into Blueprint (2) and
    /// PartialClass (4).
    /// </summary>
    [Guid("DBDF9319-8FCC-4950-A50D-1E6FB5490869")]
    public enum vsCMClassKind
    {
        vsCMClassKindMainClass = 1,
        vsCMClassKindBlueprint = 2,
        vsCMClassKindPartialClass = 4,
        vsCMClassKindModule = 8,
    }

    /// <summary>
    /// None is 0, so HasFlag(vsCMOverrideKindNone) is true for every value; test None with equality
    /// instead.
    /// </summary>
    [Guid("3E30C32D-9E8D-4919-8CC4-C3D75879BC52")]
    public enum vsCMOverrideKind
    {
        vsCMOverrideKindNone = 0,
        vsCMOverrideKindAbstract = 1,
        vsCMOverrideKindVirtual = 2,
        vsCMOverrideKindOverride = 4,
        vsCMOverrideKindNew = 8,
        vsCMOverrideKindSealed = 16,
    }

    /// <summary>
    /// The values combine as bits; for example Ref (2) with Optional (8) gives 10, and None (0)
    /// again needs an equality test.
    /// </summary>
    [Guid("2366AEF3-BA49-4A96-B4A1-B8BF1ACB2600")]
    public enum vsCMParameterKind
    {
        vsCMParameterKindNone = 0,
        vsCMParameterKindIn = 1,
        vsCMParameterKindRef = 2,
        vsCMParameterKindOut = 4,
        vsCMParameterKindOptional = 8,
        vsCMParameterKindParamArray = 16,
    }
}
