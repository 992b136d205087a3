using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// A position in the code.
    /// </summary>
    public interface IPosition
    {
        /// <summary>Code element that the offset is relative to.</summary>
        object Source { get; }
        /// <summary>Character offset from the start of <see cref="Source"/>.</summary>
        int Offset { get; }
        /// <summary>Language of the code.</summary>
        ILanguageDefinition Language { get; }
        /// <summary>A new position moved by the given number of characters.</summary>
        IPosition Shift(int offset);
    }

    /// <summary>
    /// Reads, writes and generates code of a language.
    /// </summary>
    public interface ILanguageDefinition
    {
        /// <summary>Keys of the language.</summary>
        string[] Languages { get; }
        /// <summary>Reads code at the position.</summary>
        object Read(IPosition position, int length);
        /// <summary>Replaces <paramref name="length"/> characters at the position with the data.</summary>
        void Write(object data, IPosition position, int length);
        /// <summary>Length of the data in characters.</summary>
        int Length(object element);
        /// <summary>Commits the written changes; true when it succeeded.</summary>
        bool Flush();
        /// <summary>Whether the editor can show the position.</summary>
        bool CanNavigate(IPosition position);
        /// <summary>Shows the position in the editor.</summary>
        void Navigate(IPosition position);
        /// <summary>Code declaring a variable holding a new object.</summary>
        object CreateObject(string varName, IType type, object[] arguments, IContext context);
        /// <summary>Code declaring a variable.</summary>
        object Declaration(string varName, IType type, IContext context);
        /// <summary>Code of a string literal.</summary>
        object StringLiteral(string str);
        /// <summary>Code giving the type object of the type.</summary>
        object TypeOf(IType type, IContext context);
        /// <summary>Code of an argument with its separator.</summary>
        object AddArgument(object data, ArgumentKind kind);
        /// <summary>Code of a call.</summary>
        object Call(object calledObject, string functionName, params object[] arguments);
        /// <summary>Code of a statement line made of the data.</summary>
        object Line(object data);
    }

    /// <summary>
    /// Maps positions and lines of the code before an edit to the code after it.
    /// </summary>
    public interface IEditTransformation
    {
        /// <summary>The position after the edit, or null.</summary>
        IPosition Map(IPosition position);
        /// <summary>The line after the edit, or null.</summary>
        IInterpretedLine Map(IInterpretedLine line);
    }

    /// <summary>
    /// An edit that the user can choose.
    /// </summary>
    public interface IEditation
    {
        /// <summary>Whether the edit can be chosen.</summary>
        bool IsActive { get; }
        /// <summary>Text of the menu entry.</summary>
        string MenuEntry { get; }
        /// <summary>Makes the edit; null when it was cancelled.</summary>
        IEditTransformation MakeTransformation(IEditTransformation origTransformation);
    }

    /// <summary>
    /// Editing hooks of an instance.
    /// </summary>
    public interface IEditations
    {
        /// <summary>Records a child of the instance.</summary>
        void AddChild(IInstance child, IRemoveProvider removeProvider = null);
        /// <summary>Forgets a child of the instance.</summary>
        void RemoveChild(IInstance child);
        /// <summary>Adds an edit.</summary>
        void AddEditation(IEditation editation);
        /// <summary>Adds an accepter of dropped instances of the type; the type must not have one.</summary>
        void AddInstanceAccepter(string acceptedType, IInstanceAccepter accepter);
        /// <summary>Removes the accepter of the type.</summary>
        void RemoveAccepter(string acceptedType);
        /// <summary>Sets where the instance was created; the first one wins.</summary>
        void SetCreationPosition(IPosition position);
        /// <summary>Records code that can be removed with the instance.</summary>
        void AddRemoveProvider(IRemoveProvider removeProvider, IInterpretedLine currentLine);
        /// <summary>Records the line that last changed the instance.</summary>
        void SetLastModification(IInterpretedLine line);
        /// <summary>The line that last changed the instance, after the transformation.</summary>
        IInterpretedLine GetLastModification(IEditTransformation origTransformation);
        /// <summary>Where the instance was created.</summary>
        IPosition CreationPosition { get; }
        /// <summary>Removes a child from the instance.</summary>
        IEditTransformation ExcludeChild(IInstance excludedChild, IEditTransformation origTransformation);
        /// <summary>Accepts a dropped instance; null when refused.</summary>
        IEditTransformation Accept(IInstance acceptedInst, IEditTransformation origTransformation);
        /// <summary>Every edit of the instance.</summary>
        IEditation[] GetEditations();
    }

    /// <summary>
    /// Accepts an instance dropped onto another.
    /// </summary>
    public interface IInstanceAccepter
    {
        /// <summary>Writes the code that accepts the instance; null when refused.</summary>
        IEditTransformation Accept(IInstance instance, IEditTransformation origTransformation);
    }

    /// <summary>
    /// Code that can be removed.
    /// </summary>
    public interface IRemoveProvider
    {
        /// <summary>Start of the removed code.</summary>
        IPosition RemStart { get; }
        /// <summary>End of the removed code.</summary>
        IPosition RemEnd { get; }
        /// <summary>Start of the code that is read.</summary>
        IPosition ReadStart { get; }
        /// <summary>Whether the code can be removed without removing its parent.</summary>
        bool IsOptional { get; set; }
        /// <summary>Runs after the removal, or null.</summary>
        AfterRemove AfterRemove { get; }
        /// <summary>Position before the line of the code, after the transformation.</summary>
        IPosition BeforeLinePosition(IEditTransformation transformation);
        /// <summary>Code containing this code, or null.</summary>
        IRemoveProvider Parent { get; set; }
        /// <summary>Code inside this code.</summary>
        IRemoveProvider[] Children { get; }
    }

    /// <summary>
    /// Result of a removal.
    /// </summary>
    public interface IRemovingProtocol
    {
        /// <summary>Transformation that the removal made.</summary>
        IEditTransformation RemoveTransformation { get; }
        /// <summary>Every provider that was removed, the cascaded ones included.</summary>
        IEnumerable<IRemoveProvider> RemovedProviders { get; }
    }

    /// <summary>
    /// Editations of a call.
    /// </summary>
    public interface ICallEditations
    {
        /// <summary>Remover of the argument.</summary>
        IRemoveProvider ArgumentRemover(int index);
        /// <summary>Writer of the argument; the index after the last one appends.</summary>
        IWriter ArgumentWriter(int index);
        /// <summary>Accepter that adds the instance as an argument.</summary>
        IInstanceAccepter ArgumentAccepter();
    }

    /// <summary>
    /// Writes code.
    /// </summary>
    public interface IWriter
    {
        /// <summary>Language of the code.</summary>
        ILanguageDefinition Language { get; }
        /// <summary>Writes the data.</summary>
        IEditTransformation Write(object data, IEditTransformation origTransformation);
    }
}
