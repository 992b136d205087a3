/*
 * Declares an empty class in the LanguageDefinitions namespace and nothing else.
 */
namespace Extensions.LanguageDefinitions
{
  class NamespaceDoc {}
}
