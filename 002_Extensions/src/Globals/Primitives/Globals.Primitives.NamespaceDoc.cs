/*
 * Declares the Extensions.Globals.Primitives namespace holding one empty, internal, memberless
 * class.
 */
namespace Extensions.Globals.Primitives {
    class NamespaceDoc { }
}
