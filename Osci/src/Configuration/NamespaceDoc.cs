namespace Osci.Configuration
{
    /// <summary>
    /// The namespace design pattern namespace only contains documentation.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
