/*
 * Declares the Extensions.Globals.Interfaces namespace holding one empty, internal, memberless
 * class.
 */
namespace Extensions.Globals.Interfaces {
    class NamespaceDoc { }
}
