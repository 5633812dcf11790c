/*
 * Empty class in this namespace, with no members or behavior.
 */
namespace Osci.MessageTypes
{
  internal class NamespaceDoc
  {
  }
}
