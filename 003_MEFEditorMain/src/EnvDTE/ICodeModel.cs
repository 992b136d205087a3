using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EnvDTE
{
    #region Enumerations

    /// <summary>
    /// Embedded interop types are matched on this scope and type-name pair. A rename or typo here
    /// makes this enum a different type from the one other assemblies embed.
    /// </summary>
    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE.vsBuildState")]
    [Guid("16386F0E-4AD2-41B8-8D6F-7FF230AE1D17")]
    public enum vsBuildState
    {
        /// <summary>
        /// Values cross the COM boundary as plain integers and must equal the library's numbers. No
        /// member is 0, so a default-initialised value is none of the three states.
        /// </summary>
        vsBuildStateNotStarted = 1,
        vsBuildStateInProgress = 2,
        vsBuildStateDone = 3,
    }

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE.vsCMAccess")]
    public enum vsCMAccess
    {
        vsCMAccessPublic = 1,
        vsCMAccessPrivate = 2,
        vsCMAccessProject = 4,
        vsCMAccessProtected = 8,
        vsCMAccessDefault = 32,
        vsCMAccessAssemblyOrFamily = 64,
        vsCMAccessWithEvents = 128,
        /// <summary>
        /// 12 is vsCMAccessProject (4) | vsCMAccessProtected (8). A bitwise test for either 4 or 8
        /// also matches this value, so use equality when this exact combination matters.
        /// </summary>
        vsCMAccessProjectOrProtected = 12,
    }

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE.vsCMElement")]
    public enum vsCMElement
    {
        /// <summary>
        /// Zero is a real member here, so a default-initialised vsCMElement reads as Other rather
        /// than as "not set".
        /// </summary>
        vsCMElementOther = 0,
        vsCMElementClass = 1,
        vsCMElementFunction = 2,
        vsCMElementVariable = 3,
        vsCMElementProperty = 4,
        vsCMElementNamespace = 5,
        vsCMElementParameter = 6,
        vsCMElementAttribute = 7,
        vsCMElementInterface = 8,
        vsCMElementDelegate = 9,
        vsCMElementEnum = 10,
        vsCMElementStruct = 11,
        vsCMElementUnion = 12,
        vsCMElementLocalDeclStmt = 13,
        vsCMElementFunctionInvokeStmt = 14,
        vsCMElementPropertySetStmt = 15,
        vsCMElementAssignmentStmt = 16,
        vsCMElementInheritsStmt = 17,
        vsCMElementImplementsStmt = 18,
        vsCMElementOptionStmt = 19,
        vsCMElementVBAttributeStmt = 20,
        vsCMElementVBAttributeGroup = 21,
        vsCMElementEventsDeclaration = 22,
        vsCMElementUDTDecl = 23,
        vsCMElementDeclareDecl = 24,
        vsCMElementDefineStmt = 25,
        vsCMElementTypeDef = 26,
        vsCMElementIncludeStmt = 27,
        vsCMElementUsingStmt = 28,
        vsCMElementMacro = 29,
        vsCMElementMap = 30,
        vsCMElementIDLImport = 31,
        vsCMElementIDLImportLib = 32,
        vsCMElementIDLCoClass = 33,
        vsCMElementIDLLibrary = 34,
        vsCMElementImportStmt = 35,
        vsCMElementMapEntry = 36,
        vsCMElementVCBase = 37,
        vsCMElementEvent = 38,
        vsCMElementModule = 39,
    }

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE.vsCMPart")]
    public enum vsCMPart
    {
        vsCMPartName = 1,
        vsCMPartAttributes = 2,
        vsCMPartHeader = 4,
        vsCMPartWhole = 8,
        vsCMPartBody = 16,
        vsCMPartNavigate = 32,
        /// <summary>
        /// 68 is vsCMPartHeader (4) plus bit 64, which has no member of its own. 80 below is
        /// likewise vsCMPartBody (16) plus 64.
        /// </summary>
        vsCMPartAttributesWithDelimiter = 68,
        vsCMPartBodyWithDelimiter = 80,
        /// <summary>
        /// 6 is vsCMPartHeader (4) | vsCMPartAttributes (2). 10 below is vsCMPartWhole (8) |
        /// vsCMPartAttributes (2).
        /// </summary>
        vsCMPartHeaderWithAttributes = 6,
        vsCMPartWholeWithAttributes = 10,
    }

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE.vsCMTypeRef")]
    public enum vsCMTypeRef
    {
        vsCMTypeRefOther = 0,
        vsCMTypeRefCodeType = 1,
        vsCMTypeRefArray = 2,
        vsCMTypeRefVoid = 3,
        vsCMTypeRefPointer = 4,
        vsCMTypeRefString = 5,
        vsCMTypeRefObject = 6,
        vsCMTypeRefByte = 7,
        vsCMTypeRefChar = 8,
        vsCMTypeRefShort = 9,
        vsCMTypeRefInt = 10,
        vsCMTypeRefLong = 11,
        vsCMTypeRefFloat = 12,
        vsCMTypeRefDouble = 13,
        vsCMTypeRefDecimal = 14,
        vsCMTypeRefBool = 15,
        vsCMTypeRefVariant = 16,
    }
    #endregion

    #region Interfaces

    /// <summary>
    /// [TypeIdentifier] without arguments takes the type's identity from the Guid, so the Guid must
    /// stay the library's interface id.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("7B988E06-2581-485E-9322-04881E0600D0")]
    [DefaultMember("Value")]
    public interface Property
    {
        /// <summary>
        /// DispId 0 is the dispatch default member, matching [DefaultMember("Value")]. Marshalling
        /// as Struct passes the value as a VARIANT, so any automation value can come through as
        /// object.
        /// </summary>
        object Value { [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(0)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("4CC8CCF5-A926-4646-B17F-B4940CAED472")]
    [DefaultMember("Item")]
    public interface Properties : IEnumerable
    {
        /// <summary>
        /// The index travels as a VARIANT, so either a number or a string can be passed. Which
        /// forms are accepted is decided by the library.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Property Item([In][MarshalAs(UnmanagedType.Struct)] object index);
    }

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [Guid("9043FDA1-345B-4364-900F-BC8598EB8E4F")]
    public interface ConfigurationManager : IEnumerable
    {
        Configuration ActiveConfiguration { [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("90813589-FE21-4AA4-A2E5-053FD274E980")]
    public interface Configuration
    {
        Properties Properties { [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("C1FFE800-028B-4475-A907-14F51F19BB7D")]
    public interface EditPoint : TextPoint
    {
        [DispId(134)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([In][MarshalAs(UnmanagedType.Struct)] object PointOrCount);
    }

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [Guid("8E2F1269-185E-43C7-8899-950AD2769CCF")]
    public interface ProjectItems : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator id. The custom marshaler wraps the returned
        /// IEnumVARIANT as a .NET IEnumerator, and 'new' makes this declaration the one foreach
        /// binds to.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("E3EC0ADD-31B3-461F-8303-8A5E6931257A")]
    [DefaultMember("Item")]
    public interface Projects : IEnumerable
    {
        /// <summary>
        /// Like Properties.Item, the index is a VARIANT. DispId 0 makes this the default member
        /// named in [DefaultMember("Item")].
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Project Item([In][MarshalAs(UnmanagedType.Struct)] object index);
        int Count { [DispId(10)]
        get; }
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("63EB5C39-CA8F-498E-9A66-6DD4A27AC95B")]
    public interface Document
    {
        string FullName { [DispId(103)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        ProjectItem ProjectItem { [DispId(110)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        [DispId(132)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Object([In][MarshalAs(UnmanagedType.BStr)] string ModelKind = "");
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("134170F8-93B1-42DD-9F89-A2AC7010BA07")]
    public interface Events
    {
        SolutionEvents SolutionEvents { [DispId(302)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        ProjectItemsEvents SolutionItemsEvents { [DispId(310)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// IndexerName makes the compiled accessor get_TextEditorEvents, matching the library's
        /// property name. The indexer argument is the document filter, and it defaults to null.
        /// </summary>
        [IndexerName("TextEditorEvents")]
        TextEditorEvents this[[In][MarshalAs(UnmanagedType.Interface)] TextDocument TextDocumentFilter = null] { [DispId(313)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("A3C1C40C-9218-4D4C-9DAA-075F64F6922C")]
    public interface SolutionBuild
    {
        vsBuildState BuildState { [DispId(5)]
        get; }
        /// <summary>
        /// The getter and setter share DispId 7 and pass the value as a VARIANT, so its shape is
        /// set by the library, not by this declaration.
        /// </summary>
        object StartupProjects { [DispId(7)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(7)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("0CFBC2BA-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    public interface CodeVariable
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; [DispId(0)]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        vsCMElement Kind { [DispId(5)]
        get; }
        object InitExpression { [DispId(33)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(33)]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
        CodeTypeRef Type { [DispId(35)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; [DispId(35)]
        [param: MarshalAs(UnmanagedType.Interface)]
        set; }
        CodeElements Attributes { [DispId(38)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        bool IsShared { [DispId(42)]
        get; [DispId(42)]
        set; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("0CFBC2BC-0D4E-11D3-8997-00C04F688DDE")]
    public interface CodeTypeRef
    {
        vsCMTypeRef TypeKind { [DispId(3)]
        get; }
        CodeTypeRef ElementType { [DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; [DispId(5)]
        [param: MarshalAs(UnmanagedType.Interface)]
        set; }
        string AsFullName { [DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        int Rank { [DispId(8)]
        get; [DispId(8)]
        set; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("ED1A3F99-4477-11D3-89BF-00C04F688DDE")]
    public interface FileCodeModel
    {
        ProjectItem Parent { [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements CodeElements { [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [Guid("866311E6-C887-4143-9833-645F5B93F6F1")]
    public interface Project
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; [DispId(0)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        ProjectItems ProjectItems { [DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        object Object { [DispId(205)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get; }
        string FullName { [DispId(209)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        ConfigurationManager ConfigurationManager { [DispId(213)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("CB218890-1382-472B-9118-782700C88115")]
    public interface TextDocument
    {
        Document Parent { [DispId(151)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        TextPoint StartPoint { [DispId(132)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        TextPoint EndPoint { [DispId(133)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("7F59E94E-4939-40D2-9F7F-B7651C25905D")]
    public interface TextPoint
    {
        TextDocument Parent { [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        int AbsoluteCharOffset { [DispId(13)]
        get; }
        [DispId(34)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EditPoint CreateEditPoint();
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Event delegates are matched to the library's by this identifier string. Their parameter
    /// lists and marshalling must stay exactly as declared for event sinks to bind.
    /// </summary>
    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispProjectItemsEvents_ItemAddedEventHandler")]
    public delegate void _dispProjectItemsEvents_ItemAddedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispProjectItemsEvents_ItemRemovedEventHandler")]
    public delegate void _dispProjectItemsEvents_ItemRemovedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispSolutionEvents_AfterClosingEventHandler")]
    public delegate void _dispSolutionEvents_AfterClosingEventHandler();

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispSolutionEvents_OpenedEventHandler")]
    public delegate void _dispSolutionEvents_OpenedEventHandler();

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispSolutionEvents_ProjectAddedEventHandler")]
    public delegate void _dispSolutionEvents_ProjectAddedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] Project Project);

    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispSolutionEvents_ProjectRemovedEventHandler")]
    public delegate void _dispSolutionEvents_ProjectRemovedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] Project Project);

    /// <summary>
    /// StartPoint and EndPoint bound the changed text. Hint arrives as a raw int with no enum
    /// declared here.
    /// </summary>
    [TypeIdentifier("80cc9f66-e7d8-4ddd-85b6-d9e6cd0e93e2", "EnvDTE._dispTextEditorEvents_LineChangedEventHandler")]
    public delegate void _dispTextEditorEvents_LineChangedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] TextPoint StartPoint,
        [MarshalAs(UnmanagedType.Interface)] TextPoint EndPoint, int Hint);
    #endregion
}
