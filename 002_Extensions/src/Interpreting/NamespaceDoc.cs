namespace Extensions.Interpreting
{
	/// <summary>
	/// Этот класс является подкладкой для страницы пространства имён Extensions.Interpreting
	/// </summary>
	class NamespaceDoc { }
}
