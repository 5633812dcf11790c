/*
 * Response type for the close request, with an empty Action.
 */
using Osci.MessageMapping;

namespace Osci.MessageTypes
{
  internal class MessageBoxCloseResponse : OsciResponseBase
  {
    protected override string SoapAction
    {
      get { return string.Empty; }
    }
  }
}
