/*
 * Declares one empty internal class in this namespace, with no members or behavior.
 */
namespace Extensions.Globals.ExtensionConnectors
{
    class NamespaceDoc { }
}
