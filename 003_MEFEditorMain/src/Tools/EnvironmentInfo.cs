using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    /// <summary>
    /// CodeBase is read on every access, so it follows changes to the current output path.
    /// </summary>
    internal class EnvironmentInfo : IEnvironmentInfo
    {
        /// <summary> Path to the code base </summary>
        public string CodeBase { get { return SourceCodeEnvironment.CurrentOutputPath; } }
    }
}
