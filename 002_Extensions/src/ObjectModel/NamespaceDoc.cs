/*
 * Holds an empty class with no members in the ObjectModel namespace.
 */
namespace Extensions.ObjectModel
{
	class NamespaceDoc { }
}
