using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Editations;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.TypeSystem.Primitives
{
    /// <summary> Informs loaders about the loading process </summary>
    internal class TypeLoadingConnector : ITypeLoadingConnector
    {
        /// <summary> Type which is being loaded </summary>
        public IType LoadedType { get; private set; }
        /// <summary> Environment info </summary>
        public IEnvironmentInfo EnvironmentInfo { get; private set; }
        /// <summary> Instance creator </summary>
        public IInstanceCreator InstanceCreator { get; private set; }

        /// <summary> Create new connector. Should be created by type loader, not user code </summary>
        /// <param name="loadedType">Type which is being loaded</param>
        public TypeLoadingConnector(InternalType loadedType)
        {
            LoadedType = loadedType;
            // Captured once here, so the connector keeps the environment info current at
            // construction.
            EnvironmentInfo = SourceCodeEnvironment.EnvironmentInfo;
            // A fresh CrossCallData gives loaders their own execution data and instance counts,
            // apart from any running call stack. Its constructor also creates the Null and Void
            // instances.
            InstanceCreator = new Main.ObjectModel.Executing.CrossCallData().InstanceCreator;
        }

        /// <summary> Add static edition </summary>
        /// <param name="entryDescription">Text which user will see in context menu</param>
        /// <param name="argsCreator">The function creates and return event args</param>
        public void AddStaticEditation(string entryDescription, ArgsCreator argsCreator)
        {
            // The edition is registered for the type being loaded.
            StaticEditations.AddMainMenuEditation(entryDescription, LoadedType, argsCreator);
        }

        /// <summary>
        /// The description is optional and may be null.
        /// </summary>
        public void Log(LogLevels level, string message, string description = null)
        {
            var entry = new LogEntry(level, message, description, null);
            Main.Log.Entry(entry);
        }
    }
}
