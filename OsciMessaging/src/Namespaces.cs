using System.Xml.Serialization;

namespace Osci.Messaging
{
    /// <summary>
    /// Defines the four Namespace URI's used in this API
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// Values are matched exactly against element namespaces, so the trailing slash or hash in
        /// each URI matters.
        /// </summary>
        public const string Osci = "http://www.osci.eu/ws/2008/05/transport";
        public const string WsAddressing = "http://www.w3.org/2005/08/addressing";
        public const string Xkms = "http://www.w3.org/2002/03/xkms#";
        public const string WsTrust = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/";
    }
}
