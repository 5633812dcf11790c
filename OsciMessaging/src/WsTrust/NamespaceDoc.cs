/*
 * Empty internal placeholder for the WsTrust namespace, marked CompilerGenerated, with no members.
 */
namespace Osci.Messaging.WsTrust
{
    using System.Runtime.CompilerServices;

    [CompilerGenerated]
    internal class NamespaceDoc
    {
    }
}
