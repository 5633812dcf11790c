/*
 * Contract for code that adjusts a WCF client's credentials before use.
 */
using System.ServiceModel.Description;

namespace Osci.Configuration
{
    public interface IClientCredentialsConfigurator
    {
        void Configure(ClientCredentials credentials);
    }
}
