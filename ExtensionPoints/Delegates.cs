using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Body of a native method: runs it on the given call and returns its result
    /// (<c>info.This</c> for constructors, the void instance for void methods).
    /// </summary>
    /// <param name="info">Context of the call.</param>
    /// <returns>Result of the call; null is taken as the null instance.</returns>
    public delegate IInstance NativeInstructions(IExecInfo info);

    /// <summary>
    /// Runs after instances were removed from the code, e.g. to rewrite a declaration.
    /// </summary>
    /// <param name="origTransformation">Transformation that the removal made.</param>
    /// <param name="removedProviders">Every provider that was removed.</param>
    /// <returns>Transformation covering the extra changes.</returns>
    public delegate IEditTransformation AfterRemove(IEditTransformation origTransformation, IEnumerable<IRemoveProvider> removedProviders);

    /// <summary>
    /// Creates the constructor arguments (code fragments of the language) for a new object.
    /// </summary>
    /// <param name="createdType">Type of the created object.</param>
    /// <param name="language">Language that the arguments are written in.</param>
    /// <returns>The arguments; null, or a null item, cancels the creation.</returns>
    public delegate object[] ArgsCreator(IType createdType, ILanguageDefinition language);

    /// <summary>
    /// Raised when a composition point changes.
    /// </summary>
    public delegate void CompositionPointChange();
}
