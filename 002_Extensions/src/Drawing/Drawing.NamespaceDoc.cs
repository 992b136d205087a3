/*
 * Declares the Extensions.Drawing namespace holding one empty, internal, memberless class.
 */
namespace Extensions.Drawing {
    class NamespaceDoc { }
}
