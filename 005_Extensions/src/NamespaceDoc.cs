/*
 * Empty class in the Extensions namespace, with no members.
 */
namespace Extensions
{
    class NamespaceDoc
    {
    }
}
