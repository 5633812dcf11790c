/*
 * Declares an empty internal class with no members in this namespace.
 */
namespace Osci.Messaging.OsciTransport
{
    internal class NamespaceDoc
    {
    }
}
