/*
 * Declares the Visual Studio automation types the editor uses: enumerations, dispatch interfaces
 * for the solution, projects, documents, text and the code model, event interfaces with their
 * provider classes, constants and event delegates. Data is reached from DTE downward: DTE.Solution
 * gives Projects, each Project gives ProjectItems, a ProjectItem gives its FileCodeModel, and that
 * gives CodeElements. Each of those elements is cast by its Kind to CodeClass, CodeFunction or
 * another code model interface. Source text is read and changed through TextPoint and EditPoint,
 * taken from a TextDocument or from a code element's start and end points. DTE.Events hands out
 * event objects. Adding or removing a handler on them goes through the provider class named in
 * their ComEventInterface attribute, which passes the event name and the handler to its
 * ComEventProvider base.
 */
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
    /// The project's own declarations of the library's types (no [TypeIdentifier], so the Visual
    /// Studio stand-in can implement them). Names, values, Guids and DispIds are the library's.
    /// Only the members the editor uses are declared, so every interface is called through
    /// IDispatch by DispId ([InterfaceType]), never by vtable slot, and each event interface
    /// subscribes through its [ComEventInterface] provider (ComEventProvider).
    /// </summary>
    [Guid("16386F0E-4AD2-41B8-8D6F-7FF230AE1D17")]
    public enum vsBuildState
    {
        /// <summary>
        /// The members start at 1, so default(vsBuildState), which is 0, matches none of them; an
        /// unset field of this type is not vsBuildStateNotStarted.
        /// </summary>
        vsBuildStateNotStarted = 1,
        vsBuildStateInProgress = 2,
        vsBuildStateDone = 3,
    }

    /// <summary>
    /// Access values are single bits except vsCMAccessProjectOrProtected, which is 12 =
    /// vsCMAccessProject (4) | vsCMAccessProtected (8). So access == vsCMAccessProtected is false
    /// for 12, while (access &amp; vsCMAccessProtected) != 0 is true for both 8 and 12.
    /// </summary>
    public enum vsCMAccess
    {
        vsCMAccessPublic = 1,
        vsCMAccessPrivate = 2,
        vsCMAccessProject = 4,
        vsCMAccessProtected = 8,
        vsCMAccessDefault = 32,
        vsCMAccessAssemblyOrFamily = 64,
        vsCMAccessWithEvents = 128,
        vsCMAccessProjectOrProtected = 12,
    }

    /// <summary>
    /// Element kinds run from 0 to 39 without gaps and are not flags, so they are compared with ==.
    /// A CodeElement's Kind tells which code model interface the same object can be cast to, e.g.
    /// vsCMElementClass for CodeClass and vsCMElementFunction for CodeFunction.
    /// </summary>
    public enum vsCMElement
    {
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

    /// <summary>
    /// A part chooses the span that GetStartPoint and GetEndPoint return.
    /// vsCMPartHeaderWithAttributes is 6 = Header (4) | Attributes (2), and
    /// vsCMPartWholeWithAttributes is 10 = Whole (8) | Attributes (2), the default part of both
    /// methods.
    /// </summary>
    public enum vsCMPart
    {
        vsCMPartName = 1,
        vsCMPartAttributes = 2,
        vsCMPartHeader = 4,
        vsCMPartWhole = 8,
        vsCMPartBody = 16,
        vsCMPartNavigate = 32,
        vsCMPartAttributesWithDelimiter = 68,
        vsCMPartBodyWithDelimiter = 80,
        vsCMPartHeaderWithAttributes = 6,
        vsCMPartWholeWithAttributes = 10,
    }

    /// <summary>
    /// Type kinds are sequential and not flags, so they are compared with ==. When TypeKind is
    /// vsCMTypeRefArray, the CodeTypeRef's ElementType and Rank describe the array.
    /// </summary>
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

    /// <summary>
    /// The kind of a CodeFunction. Values are flags, but the C# code model reports one kind.
    /// </summary>
    public enum vsCMFunction
    {
        /// <summary>
        /// Each kind is its own bit, so a value that carried several kinds would have to be tested
        /// with (kind &amp; vsCMFunctionConstructor) != 0 rather than ==.
        /// </summary>
        vsCMFunctionOther = 0,
        vsCMFunctionConstructor = 1,
        vsCMFunctionPropertyGet = 2,
        vsCMFunctionPropertyLet = 4,
        vsCMFunctionPropertySet = 8,
        vsCMFunctionPutRef = 16,
        vsCMFunctionPropertyAssign = 32,
        vsCMFunctionSub = 64,
        vsCMFunctionFunction = 128,
        vsCMFunctionTopLevel = 256,
        vsCMFunctionDestructor = 512,
        vsCMFunctionOperator = 1024,
        vsCMFunctionVirtual = 2048,
        vsCMFunctionPure = 4096,
        vsCMFunctionConstant = 8192,
        vsCMFunctionShared = 16384,
        vsCMFunctionInline = 32768,
        vsCMFunctionComMethod = 65536,
    }

    /// <summary>
    /// Where a code element comes from: the project's sources, or metadata outside it (for
    /// example a base class from a referenced assembly).
    /// </summary>
    public enum vsCMInfoLocation
    {
        /// <summary>
        /// The locations are single bits from 1 to 8, and 0 is not among them.
        /// </summary>
        vsCMInfoLocationProject = 1,
        vsCMInfoLocationExternal = 2,
        vsCMInfoLocationNone = 4,
        vsCMInfoLocationVirtual = 8,
    }

    /// <summary>
    /// Only success (1) and cancellation (2) are named, so 0 is not a member.
    /// </summary>
    [Guid("8901FF7A-E6E8-4154-A505-135EE434817E")]
    public enum vsSaveStatus
    {
        vsSaveSucceeded = 1,
        vsSaveCancelled = 2,
    }
    #endregion

    #region Interfaces

    /// <summary>
    /// The Guid is the library's interface id, and the DispIds are the library's.
    /// </summary>
    [ComImport]
    [Guid("7B988E06-2581-485E-9322-04881E0600D0")]
    [DefaultMember("Value")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Property
    {
        /// <summary>
        /// DispId 0 on both accessors makes Value the dispatch object's default member, as
        /// DefaultMember also states. UnmanagedType.Struct carries the value as a VARIANT, so a
        /// number, a string or an object all pass through the one object-typed property.
        /// </summary>
        object Value { [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(0)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
    }

    /// <summary>
    /// A collection of Property objects, reached through Item, its DispId 0 default member.
    /// </summary>
    [ComImport]
    [Guid("4CC8CCF5-A926-4646-B17F-B4940CAED472")]
    [DefaultMember("Item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Properties : IEnumerable
    {
        /// <summary>
        /// The index travels as a VARIANT, so a property name or a number can be passed. The
        /// setting is then read or written through the returned Property's Value.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Property Item([In][MarshalAs(UnmanagedType.Struct)] object index);
    }

    /// <summary>
    /// Reached from Project.ConfigurationManager. Build settings are read through
    /// ActiveConfiguration.Properties.Item(name).Value.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("9043FDA1-345B-4364-900F-BC8598EB8E4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ConfigurationManager : IEnumerable
    {
        Configuration ActiveConfiguration { [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [Guid("90813589-FE21-4AA4-A2E5-053FD274E980")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Configuration
    {
        /// <summary>
        /// The properties of this one configuration, read through Properties.Item.
        /// </summary>
        Properties Properties { [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// EditPoint extends TextPoint, so Parent, AbsoluteCharOffset and CreateEditPoint are called on
    /// it with TextPoint's DispIds. An EditPoint can also be passed wherever GetText or ReplaceText
    /// take a TextPoint.
    /// </summary>
    [ComImport]
    [Guid("C1FFE800-028B-4475-A907-14F51F19BB7D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface EditPoint : TextPoint
    {
        /// <summary>
        /// Offset uses the same 1-based scale as TextPoint.AbsoluteCharOffset: to move to the
        /// character at 0-based index 9, pass 10.
        /// </summary>
        [DispId(172)]
        void MoveToAbsoluteOffset([In] int Offset);
        /// <summary>
        /// Text is marshalled as a BSTR. DispIds are scoped to their interface, so 132 here does
        /// not clash with DispId 132 on Document or TextDocument.
        /// </summary>
        [DispId(132)]
        void Insert([In][MarshalAs(UnmanagedType.BStr)] string Text);
        /// <summary>
        /// PointOrCount is either a TextPoint (the text up to that point) or a character count
        /// (negative counts go backwards), in GetText and ReplaceText alike.
        /// </summary>
        [DispId(134)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([In][MarshalAs(UnmanagedType.Struct)] object PointOrCount);
        /// <summary>
        /// Flags travels as a plain int, so the caller combines any option bits before the call.
        /// </summary>
        [DispId(164)]
        void ReplaceText([In][MarshalAs(UnmanagedType.Struct)] object PointOrCount, [In][MarshalAs(UnmanagedType.BStr)] string Text, [In] int Flags);
    }

    /// <summary>
    /// Both Project.ProjectItems and ProjectItem.ProjectItems return this type. A walk over a whole
    /// project therefore recurses through each item's own ProjectItems, which is how items inside
    /// folders are reached.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("8E2F1269-185E-43C7-8899-950AD2769CCF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProjectItems : IEnumerable
    {
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM: the call returns an IEnumVARIANT, and
        /// EnumeratorToEnumVariantMarshaler wraps it as an IEnumerator. The new modifier hides
        /// IEnumerable.GetEnumerator, so foreach over a ProjectItems-typed value calls this member.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// The solution's projects, reached from Solution.Projects.
    /// </summary>
    [ComImport]
    [Guid("E3EC0ADD-31B3-461F-8303-8A5E6931257A")]
    [DefaultMember("Item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Projects : IEnumerable
    {
        /// <summary>
        /// The index travels as a VARIANT, so a project name or a number can be passed.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Project Item([In][MarshalAs(UnmanagedType.Struct)] object index);
        /// <summary>
        /// Count is DispId 10 here but DispId 3 on CodeElements, so each declaration has to keep
        /// the number of its own interface.
        /// </summary>
        int Count { [DispId(10)]
        get; }
        /// <summary>
        /// Marshalled the same way as ProjectItems.GetEnumerator, so foreach yields Project
        /// objects.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// An open document. ProjectItem.Document returns one, and its Object method gives a model of
    /// the document's content.
    /// </summary>
    [ComImport]
    [DefaultMember("Name")]
    [Guid("63EB5C39-CA8F-498E-9A66-6DD4A27AC95B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        /// <summary>
        /// The full path of the document's file.
        /// </summary>
        string FullName { [DispId(103)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// The ProjectItem the document belongs to; together with ProjectItem.Document, this links
        /// an item and its document in both directions.
        /// </summary>
        ProjectItem ProjectItem { [DispId(110)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Makes the document the active one, so that a later move of its Selection happens in that
        /// document.
        /// </summary>
        [DispId(121)]
        void Activate();
        /// <summary>
        /// A TextSelection for text documents.
        /// </summary>
        object Selection { [DispId(131)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get; }
        /// <summary>
        /// The model comes back as a plain IDispatch object, and callers cast it to the interface
        /// they need, such as TextDocument.
        /// </summary>
        [DispId(132)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Object([In][MarshalAs(UnmanagedType.BStr)] string ModelKind = "");
    }

    /// <summary>
    /// Reached from DTE.Events. Each member returns an event object whose handlers are attached
    /// through the provider class named in its ComEventInterface attribute.
    /// </summary>
    [ComImport]
    [Guid("134170F8-93B1-42DD-9F89-A2AC7010BA07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Events
    {
        /// <summary>
        /// Events of the solution as a whole: opening, closing, and projects being added or
        /// removed.
        /// </summary>
        SolutionEvents SolutionEvents { [DispId(302)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Item events for the solution's own items, as opposed to items inside a project.
        /// </summary>
        ProjectItemsEvents SolutionItemsEvents { [DispId(310)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// IndexerName gives this indexer the metadata name TextEditorEvents. In C# it is used as
        /// events[document], and the optional filter defaults to null.
        /// </summary>
        [IndexerName("TextEditorEvents")]
        TextEditorEvents this[[In][MarshalAs(UnmanagedType.Interface)] TextDocument TextDocumentFilter = null] { [DispId(313)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// The solution's build state and startup projects, reached from Solution.SolutionBuild.
    /// </summary>
    [ComImport]
    [Guid("A3C1C40C-9218-4D4C-9DAA-075F64F6922C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface SolutionBuild
    {
        /// <summary>
        /// One of the three vsBuildState values, read without starting or waiting for a build.
        /// </summary>
        vsBuildState BuildState { [DispId(5)]
        get; }
        /// <summary>
        /// The getter and the setter share DispId 7 and both pass a VARIANT, so the value comes
        /// back as a plain object that the caller converts.
        /// </summary>
        object StartupProjects { [DispId(7)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(7)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
    }

    /// <summary>
    /// A field, or an enum member when its parent is a CodeEnum. Name is both the DispId 0 default
    /// member and writable.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2BA-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeVariable
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; [DispId(0)]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        vsCMElement Kind { [DispId(5)]
        get; }
        /// <summary>
        /// Passed as a VARIANT in both directions, so a read returns an object that the caller
        /// converts.
        /// </summary>
        object InitExpression { [DispId(33)]
        [return: MarshalAs(UnmanagedType.Struct)]
        get; [DispId(33)]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }
        /// <summary>
        /// The declared type; its TypeKind and AsFullName say what the type is.
        /// </summary>
        CodeTypeRef Type { [DispId(35)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; [DispId(35)]
        [param: MarshalAs(UnmanagedType.Interface)]
        set; }
        /// <summary>
        /// Attributes is DispId 38 here, 36 on CodeClass, 43 on CodeFunction and 33 on
        /// CodeParameter. A declaration copied from one of these interfaces to another needs its
        /// DispId changed as well, or it calls a different member.
        /// </summary>
        CodeElements Attributes { [DispId(38)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// True for static fields. The getter and setter share DispId 42.
        /// </summary>
        bool IsShared { [DispId(42)]
        get; [DispId(42)]
        set; }
    }

    /// <summary>
    /// Describes a type as written in a declaration. For int[][], TypeKind is vsCMTypeRefArray with
    /// Rank 1, and its ElementType is again an array of Rank 1, whose ElementType is int.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2BC-0D4E-11D3-8997-00C04F688DDE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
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
        /// <summary>
        /// Rank is the number of array dimensions: 1 for int[] and 2 for int[,].
        /// </summary>
        int Rank { [DispId(8)]
        get; [DispId(8)]
        set; }
    }

    /// <summary>
    /// The code model of one source file, from ProjectItem.FileCodeModel. Its CodeElements are the
    /// file's top-level elements, such as using directives and namespaces, and each is descended
    /// through CodeElement.Children.
    /// </summary>
    [ComImport]
    [Guid("ED1A3F99-4477-11D3-89BF-00C04F688DDE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FileCodeModel
    {
        /// <summary>
        /// The ProjectItem that owns this file, the reverse of ProjectItem.FileCodeModel.
        /// </summary>
        ProjectItem Parent { [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements CodeElements { [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// A project of the solution. Name is its DispId 0 default member and can be set.
    /// </summary>
    [ComImport]
    [DefaultMember("Name")]
    [Guid("866311E6-C887-4143-9833-645F5B93F6F1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Project
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; [DispId(0)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        /// <summary>
        /// The project's top-level items; folders hold further items in their own ProjectItems.
        /// </summary>
        ProjectItems ProjectItems { [DispId(202)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The project file's path relative to the solution folder; SolutionBuild.StartupProjects
        /// holds these names.
        /// </summary>
        string UniqueName { [DispId(204)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// A VSLangProj.VSProject for C# and Visual Basic projects.
        /// </summary>
        object Object { [DispId(205)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get; }
        /// <summary>
        /// The full path of the project file, unlike UniqueName, which is relative to the solution
        /// folder.
        /// </summary>
        string FullName { [DispId(209)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// Leads to the build settings through ActiveConfiguration.Properties.
        /// </summary>
        ConfigurationManager ConfigurationManager { [DispId(213)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// The text model of a Document, obtained by casting Document.Object. A whole file is read as
    /// StartPoint.CreateEditPoint().GetText(EndPoint).
    /// </summary>
    [ComImport]
    [Guid("CB218890-1382-472B-9118-782700C88115")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextDocument
    {
        /// <summary>
        /// The Document that this text belongs to.
        /// </summary>
        Document Parent { [DispId(151)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The TextPoint argument places the new EditPoint, and it defaults to null.
        /// </summary>
        [DispId(131)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EditPoint CreateEditPoint([In][MarshalAs(UnmanagedType.Interface)] TextPoint TextPoint = null);
        /// <summary>
        /// StartPoint and EndPoint bound the whole text, and StartPoint's AbsoluteCharOffset is 1.
        /// </summary>
        TextPoint StartPoint { [DispId(132)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        TextPoint EndPoint { [DispId(133)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// A position in a TextDocument with no editing members. To edit at that position,
    /// CreateEditPoint returns an EditPoint there.
    /// </summary>
    [ComImport]
    [Guid("7F59E94E-4939-40D2-9F7F-B7651C25905D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextPoint
    {
        TextDocument Parent { [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// AbsoluteCharOffset counts from 1, from the start of the document.
        /// </summary>
        int AbsoluteCharOffset { [DispId(13)]
        get; }
        /// <summary>
        /// For example, element.GetStartPoint(vsCMPart.vsCMPartBody).CreateEditPoint() gives a
        /// point from which Insert writes at the start of a body.
        /// </summary>
        [DispId(34)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EditPoint CreateEditPoint();
    }

    /// <summary>
    /// The root object: Solution and Events are the two ways down from it.
    /// </summary>
    [ComImport]
    [Guid("04A72314-32E9-48E2-9B87-A63603454F3E")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DTE
    {
        Events Events { [DispId(111)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        Solution Solution { [DispId(209)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// Declared with the Guid and members of the library's _Solution interface, which the
    /// library's Solution interface extends.
    /// </summary>
    [ComImport]
    [Guid("26F6CC4B-7A48-4E4D-8AF5-9E960232E05F")]
    [DefaultMember("Item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Solution : IEnumerable
    {
        /// <summary>
        /// Tells whether a solution is loaded.
        /// </summary>
        bool IsOpen { [DispId(36)]
        get; }
        SolutionBuild SolutionBuild { [DispId(38)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The solution's projects, counted by Count and fetched by Item or by enumeration.
        /// </summary>
        Projects Projects { [DispId(41)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// A file or folder in a project. Name is its DispId 0 default member and is read-only here.
    /// </summary>
    [ComImport]
    [Guid("0B48100A-473E-433C-AB8F-66B9739AB620")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ProjectItem
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        ProjectItems ProjectItems { [DispId(203)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The default ViewKind is the same string as Constants.vsViewKindPrimary. The returned
        /// Window declares no members.
        /// </summary>
        [DispId(205)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Window Open([In][MarshalAs(UnmanagedType.BStr)] string ViewKind = "{00000000-0000-0000-0000-000000000000}");
        /// <summary>
        /// Null for items that are not source files, such as folders.
        /// </summary>
        FileCodeModel FileCodeModel { [DispId(117)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Null until the item is opened.
        /// </summary>
        Document Document { [DispId(119)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The project that holds the item, also for items nested in folders.
        /// </summary>
        Project ContainingProject { [DispId(121)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// Declares no members, so a Window reference only types ProjectItem.Open's result.
    /// </summary>
    [ComImport]
    [Guid("0BEAB46B-4C07-4F94-A8D7-1626020E4E53")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Window
    {
    }

    /// <summary>
    /// The caret and selection of a text document, obtained by casting Document.Selection.
    /// </summary>
    [ComImport]
    [Guid("1FA0E135-399A-4D2C-A4FE-D21E2480F921")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextSelection
    {
        /// <summary>
        /// With Extend false, the caret moves to Offset and the selection collapses. With Extend
        /// true, the selection grows from its anchor to Offset. Offset uses the 1-based
        /// AbsoluteCharOffset scale.
        /// </summary>
        [DispId(40)]
        void MoveToAbsoluteOffset([In] int Offset, [In] bool Extend = false);
    }

    /// <summary>
    /// Declares no members.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2B4-0D4E-11D3-8997-00C04F688DDE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeModel
    {
    }

    /// <summary>
    /// Every code model interface below (CodeClass, CodeFunction, CodeAttribute...) is implemented
    /// by an object that is also a CodeElement, so a cast between them is how the code reaches the
    /// members of the other.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2B6-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeElement
    {
        /// <summary>
        /// Name is the short name, such as Foo, while FullName (DispId 3) is the qualified one,
        /// such as N.Foo.
        /// </summary>
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        string FullName { [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        ProjectItem ProjectItem { [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Kind picks the interface to cast to before members such as Bases, Parameters or
        /// InitExpression can be reached.
        /// </summary>
        vsCMElement Kind { [DispId(5)]
        get; }
        /// <summary>
        /// Direct children only: a namespace's types, or a class's members. Content nested deeper
        /// needs recursion over each child's Children.
        /// </summary>
        CodeElements Children { [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// A CodeModelLanguageConstants value, such as vsCMLanguageCSharp.
        /// </summary>
        string Language { [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// StartPoint and EndPoint are fixed spans. GetStartPoint and GetEndPoint take a vsCMPart
        /// to choose another span.
        /// </summary>
        TextPoint StartPoint { [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        TextPoint EndPoint { [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The default part, 10, is vsCMPartWholeWithAttributes. A part the element doesn't have
        /// throws.
        /// </summary>
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TextPoint GetStartPoint([In] vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes);
        /// <summary>
        /// Used with GetStartPoint on the same part. For example, a method body's text is
        /// GetStartPoint(vsCMPart.vsCMPartBody).CreateEditPoint().GetText(GetEndPoint(vsCMPart.vsCMPartBody)).
        /// </summary>
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TextPoint GetEndPoint([In] vsCMPart Part = vsCMPart.vsCMPartWholeWithAttributes);
    }

    /// <summary>
    /// A collection of code elements. Each item is a CodeElement and is cast to another interface
    /// according to its Kind.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2B5-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Item")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeElements : IEnumerable
    {
        /// <summary>
        /// DISPID_NEWENUM, marshalled to an IEnumerator as on ProjectItems.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Count uses DispId 3 here, not the DispId 10 that Projects uses.
        /// </summary>
        int Count { [DispId(3)]
        get; }
    }

    /// <summary>
    /// Declares no members. A namespace's types are reached through CodeElement.Children on the
    /// same object.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2B8-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeNamespace
    {
    }

    /// <summary>
    /// Bases holds the base class (System.Object when none is written), ImplementedInterfaces the
    /// interfaces.
    /// </summary>
    [ComImport]
    [Guid("B1F42514-91CD-4D3A-8B25-A317D8032B24")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeClass
    {
        /// <summary>
        /// Children has DispId 8, as on CodeElement, so either interface returns the same members.
        /// </summary>
        CodeElements Children { [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements Bases { [DispId(33)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Each item is a CodeAttribute whose FullName names the attribute type.
        /// </summary>
        CodeElements Attributes { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements ImplementedInterfaces { [DispId(61)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// Bases holds the interfaces the interface extends.
    /// </summary>
    [ComImport]
    [Guid("B1F42510-91CD-4D3A-8B25-A317D8032B24")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeInterface
    {
        CodeElements Bases { [DispId(33)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements Attributes { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// No Bases member is declared here, so a struct's interfaces come only from
    /// ImplementedInterfaces.
    /// </summary>
    [ComImport]
    [Guid("B1F42511-91CD-4D3A-8B25-A317D8032B24")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeStruct
    {
        CodeElements Attributes { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements ImplementedInterfaces { [DispId(61)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// The enum's values are CodeVariable children whose InitExpression is the written value text.
    /// </summary>
    [ComImport]
    [Guid("B1F42512-91CD-4D3A-8B25-A317D8032B24")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeEnum
    {
        /// <summary>
        /// Each item is a CodeAttribute; the enum's values are reached through
        /// CodeElement.Children.
        /// </summary>
        CodeElements Attributes { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// Constructors, destructors, operators and property accessors are CodeFunctions too; their
    /// FunctionKind tells them apart.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2B9-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeFunction
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        string FullName { [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        CodeElements Children { [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// The declaring element, returned as IDispatch. It is cast through CodeElement and its
        /// Kind to CodeClass, CodeStruct or CodeInterface.
        /// </summary>
        object Parent { [DispId(31)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get; }
        vsCMFunction FunctionKind { [DispId(32)]
        get; }
        /// <summary>
        /// The return type; for constructors, the declaring type.
        /// </summary>
        CodeTypeRef Type { [DispId(35)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// One CodeParameter for each parameter, in the order they are declared.
        /// </summary>
        CodeElements Parameters { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// A protected internal member can report 12 (Project | Protected), so access is tested by
        /// bits rather than by equality.
        /// </summary>
        vsCMAccess Access { [DispId(38)]
        get; }
        /// <summary>
        /// True for static members.
        /// </summary>
        bool IsShared { [DispId(40)]
        get; }
        /// <summary>
        /// True for abstract and interface members, which have no body.
        /// </summary>
        bool MustImplement { [DispId(41)]
        get; }
        CodeElements Attributes { [DispId(43)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        bool CanOverride { [DispId(50)]
        get; }
    }

    [ComImport]
    [Guid("0CFBC2BB-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeProperty
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// The property's type. It is DispId 34 here, but 35 on CodeVariable and CodeFunction and
        /// 32 on CodeParameter.
        /// </summary>
        CodeTypeRef Type { [DispId(34)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        /// <summary>
        /// Getter and Setter are null when the property lacks that accessor.
        /// </summary>
        CodeFunction Getter { [DispId(35)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeFunction Setter { [DispId(36)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements Attributes { [DispId(38)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    [ComImport]
    [Guid("0CFBC2BD-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeParameter
    {
        string Name { [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// The parameter's type, DispId 32 on this interface.
        /// </summary>
        CodeTypeRef Type { [DispId(32)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
        CodeElements Attributes { [DispId(33)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }
    }

    /// <summary>
    /// FullName is the attribute's resolved type name (e.g.
    /// "System.ComponentModel.Composition.ExportAttribute"). Parent is the element the attribute
    /// is applied to.
    /// </summary>
    [ComImport]
    [Guid("0CFBC2BE-0D4E-11D3-8997-00C04F688DDE")]
    [DefaultMember("Name")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CodeAttribute
    {
        string FullName { [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }
        /// <summary>
        /// The element the attribute sits on, returned as IDispatch and cast by its Kind.
        /// </summary>
        object Parent { [DispId(31)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        get; }
    }

    /// <summary>
    /// Declared with the Guid of the library's _SolutionEvents; the events are those of
    /// _dispSolutionEvents_Event. On Visual Studio's object, a subscription goes through
    /// SolutionEvents_EventProvider to the object's _dispSolutionEvents connection point.
    /// </summary>
    [ComImport]
    [Guid("BF8BBF37-5415-46A9-940D-594CAD9DEC26")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComEventInterface(typeof(_dispSolutionEvents), typeof(SolutionEvents_EventProvider))]
    public interface SolutionEvents
    {
        /// <summary>
        /// Each event matches the _dispSolutionEvents method of the same name, and its delegate's
        /// parameters mirror that method's parameters.
        /// </summary>
        event _dispSolutionEvents_OpenedEventHandler Opened;
        event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
        event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
        event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;
    }

    /// <summary>
    /// The source dispinterface of the solution events, with the methods that SolutionEvents
    /// subscribes to.
    /// </summary>
    [ComImport]
    [Guid("FBCFF1C2-261C-11D1-AE5E-00A0C90F26F4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _dispSolutionEvents
    {
        /// <summary>
        /// These DispIds are the ids the source fires its events with; a dispatch sink is matched
        /// on them, not on the method names.
        /// </summary>
        [DispId(1)]
        void Opened();
        [DispId(3)]
        void AfterClosing();
        [DispId(6)]
        void ProjectAdded([In][MarshalAs(UnmanagedType.Interface)] Project Project);
        [DispId(7)]
        void ProjectRemoved([In][MarshalAs(UnmanagedType.Interface)] Project Project);
    }

    /// <summary>
    /// Turns += and -= on SolutionEvents into Combine and Remove calls on the ComEventProvider
    /// base. Each call passes the handler and a name equal to the matching _dispSolutionEvents
    /// method's name.
    /// </summary>
    internal sealed class SolutionEvents_EventProvider : ComEventProvider<_dispSolutionEvents>, SolutionEvents
    {
        /// <summary>
        /// source is the object whose events are subscribed, and it is handed unchanged to the
        /// base.
        /// </summary>
        public SolutionEvents_EventProvider(object source)
            : base(source)
        {
        }

        public event _dispSolutionEvents_OpenedEventHandler Opened
        {
            add { Combine("Opened", value); }
            remove { Remove("Opened", value); }
        }

        public event _dispSolutionEvents_AfterClosingEventHandler AfterClosing
        {
            add { Combine("AfterClosing", value); }
            remove { Remove("AfterClosing", value); }
        }

        public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded
        {
            add { Combine("ProjectAdded", value); }
            remove { Remove("ProjectAdded", value); }
        }

        public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved
        {
            add { Combine("ProjectRemoved", value); }
            remove { Remove("ProjectRemoved", value); }
        }
    }

    /// <summary>
    /// Declared with the Guid of the library's _ProjectItemsEvents; the events are those of
    /// _dispProjectItemsEvents_Event, subscribed through ProjectItemsEvents_EventProvider.
    /// </summary>
    [ComImport]
    [Guid("22800963-2811-410D-BF87-A7808EAC977D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComEventInterface(typeof(_dispProjectItemsEvents), typeof(ProjectItemsEvents_EventProvider))]
    public interface ProjectItemsEvents
    {
        event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
        event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
    }

    /// <summary>
    /// The source dispinterface of the project item events. ItemAdded is DispId 1 and ItemRemoved
    /// is DispId 2.
    /// </summary>
    [ComImport]
    [Guid("6962753F-EFD5-41C5-B083-D70687166AEB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _dispProjectItemsEvents
    {
        [DispId(1)]
        void ItemAdded([In][MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);
        [DispId(2)]
        void ItemRemoved([In][MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);
    }

    /// <summary>
    /// The same scheme as SolutionEvents_EventProvider, for the ItemAdded and ItemRemoved events.
    /// </summary>
    internal sealed class ProjectItemsEvents_EventProvider : ComEventProvider<_dispProjectItemsEvents>, ProjectItemsEvents
    {
        public ProjectItemsEvents_EventProvider(object source)
            : base(source)
        {
        }

        public event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded
        {
            add { Combine("ItemAdded", value); }
            remove { Remove("ItemAdded", value); }
        }

        public event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved
        {
            add { Combine("ItemRemoved", value); }
            remove { Remove("ItemRemoved", value); }
        }
    }

    /// <summary>
    /// Declared with the Guid of the library's _TextEditorEvents; the event is that of
    /// _dispTextEditorEvents_Event, subscribed through TextEditorEvents_EventProvider.
    /// </summary>
    [ComImport]
    [Guid("23B7A868-6C89-436A-94FA-25D755456A77")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComEventInterface(typeof(_dispTextEditorEvents), typeof(TextEditorEvents_EventProvider))]
    public interface TextEditorEvents
    {
        event _dispTextEditorEvents_LineChangedEventHandler LineChanged;
    }

    [ComImport]
    [Guid("2699DD44-C507-4DA3-AA34-314A6C21DFE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _dispTextEditorEvents
    {
        /// <summary>
        /// StartPoint and EndPoint bound the changed text, and Hint arrives as a plain int.
        /// </summary>
        [DispId(1)]
        void LineChanged([In][MarshalAs(UnmanagedType.Interface)] TextPoint StartPoint,
            [In][MarshalAs(UnmanagedType.Interface)] TextPoint EndPoint, [In] int Hint);
    }

    /// <summary>
    /// The same scheme again, with the single LineChanged event.
    /// </summary>
    internal sealed class TextEditorEvents_EventProvider : ComEventProvider<_dispTextEditorEvents>, TextEditorEvents
    {
        public TextEditorEvents_EventProvider(object source)
            : base(source)
        {
        }

        public event _dispTextEditorEvents_LineChangedEventHandler LineChanged
        {
            add { Combine("LineChanged", value); }
            remove { Remove("LineChanged", value); }
        }
    }

    #endregion

    #region Constants

    /// <summary>
    /// String constants of the library; vsViewKindPrimary opens an item in its default view.
    /// </summary>
    [Guid("B1AB3125-0744-4B46-AA7A-8902E36D2E15")]
    public abstract class Constants
    {
        /// <summary>
        /// The same string as the default ViewKind of ProjectItem.Open, so Open() and
        /// Open(vsViewKindPrimary) ask for the same view.
        /// </summary>
        public const string vsViewKindPrimary = "{00000000-0000-0000-0000-000000000000}";
    }

    /// <summary>
    /// The values of CodeElement.Language.
    /// </summary>
    [Guid("D83C7FAD-BC3A-46BB-9BFC-C0091329626D")]
    public abstract class CodeModelLanguageConstants
    {
        /// <summary>
        /// A CodeElement whose Language equals this string comes from C# source.
        /// </summary>
        public const string vsCMLanguageCSharp = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";
    }
    #endregion

    #region Delegates

    /// <summary>
    /// Event delegates have the library's names. Their parameter lists and marshalling must stay
    /// exactly as declared for event sinks to bind.
    /// </summary>
    public delegate void _dispProjectItemsEvents_ItemAddedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);

    public delegate void _dispProjectItemsEvents_ItemRemovedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] ProjectItem ProjectItem);

    /// <summary>
    /// No arguments, matching _dispSolutionEvents.AfterClosing.
    /// </summary>
    public delegate void _dispSolutionEvents_AfterClosingEventHandler();

    /// <summary>
    /// No arguments, matching _dispSolutionEvents.Opened.
    /// </summary>
    public delegate void _dispSolutionEvents_OpenedEventHandler();

    /// <summary>
    /// The added project arrives as an interface pointer marshalled to Project, as in
    /// _dispSolutionEvents.ProjectAdded.
    /// </summary>
    public delegate void _dispSolutionEvents_ProjectAddedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] Project Project);

    public delegate void _dispSolutionEvents_ProjectRemovedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] Project Project);

    /// <summary>
    /// The parameters come in the same order as _dispTextEditorEvents.LineChanged: start point, end
    /// point, then hint.
    /// </summary>
    public delegate void _dispTextEditorEvents_LineChangedEventHandler(
        [In, MarshalAs(UnmanagedType.Interface)] TextPoint StartPoint,
        [MarshalAs(UnmanagedType.Interface)] TextPoint EndPoint, int Hint);
    #endregion
}
