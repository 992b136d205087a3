using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Editations
{
    /// <summary>
    /// converting data about editor parameters description of type
    /// used to send editor parameters data between serverside types
    /// EntryDescription is simple string showing to user on editor
    /// ArgsCreator is created by serverside type parameters, for user to setup in editor
    /// LoadedType is serverside type for callback functions to identify call source
    /// </summary>
    class EditationData
    {
        /// <summary>
        /// Shown to the user in the editor as the entry label; the class only stores it and never
        /// checks it for null.
        /// </summary>
        public readonly string EntryDescription;
        public readonly ArgsCreator ArgsCreator;
        public readonly IType LoadedType;

        /// <summary>
        /// All three values are fixed at construction and exposed as readonly fields, so an
        /// instance never changes after creation.
        /// </summary>
        public EditationData(string entryDescription, IType loadedType, ArgsCreator argsCreator)
        {
            this.EntryDescription = entryDescription;
            this.ArgsCreator = argsCreator;
            this.LoadedType = loadedType;
        }
    }
}
