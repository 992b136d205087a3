namespace Extensions.LanguageDefinitions
{
    /// <summary>
    /// The delegate for a bool action
    /// </summary>
    /// <returns>if the action was successful</returns>
    delegate bool BoolAction();
}
