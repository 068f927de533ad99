/*
 * Declares an empty, member-less class in the CalveRia namespace.
 */
namespace CalveRia
{
    class NamespaceDoc
    {
    }
}
