/*
 * Exposes the XKMS UseKeyWith pair of application and identifier as two string properties that
 * read and write the proxy directly, with no checks.
 */
namespace Osci.Messaging.Xkms
{
    using Osci.Messaging.Core;
    using XkmsProxy = Osci.ProxyTypes.Xkms;

    public class KeyApplicationUsage : FacadeType<XkmsProxy.UseKeyWithType>
    {
        public string Application
        {
            get { return Inner.Application; }
            set { Inner.Application = value; }
        }

        public string Identifier
        {
            get { return Inner.Identifier; }
            set { Inner.Identifier = value; }
        }
    }
}
