/*
 * Empty internal placeholder for the WsAddressing namespace, marked CompilerGenerated, with no
 * members.
 */
namespace Osci.Messaging.WsAddressing
{
    using System.Runtime.CompilerServices;

    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
