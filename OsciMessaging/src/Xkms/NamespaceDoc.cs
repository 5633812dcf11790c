namespace Osci.Messaging.Xkms
{
    /// <summary>
    /// The OSCI XKMS framework for OSCI 2.0 allows to implement XKMS use cases within OSCI 2.0 transactions. This allows to utilize the OSCI transport infrastructure to transport XKMS messages (Validate) between a client and a XKMS service provider.
    /// </summary>
    class NamespaceDoc
    {
    }
}
