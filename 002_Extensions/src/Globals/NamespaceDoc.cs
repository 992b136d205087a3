/*
 * Declares an empty class with no members in Extensions.Globals.
 */
namespace Extensions.Globals
{
	class NamespaceDoc
	{
	}
}
