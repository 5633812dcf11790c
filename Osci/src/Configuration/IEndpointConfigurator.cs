/*
 * Contract for code that adjusts a WCF ServiceEndpoint handed to it.
 */
using System.ServiceModel.Description;

namespace Osci.Configuration
{
    public interface IEndpointConfigurator
    { 
        void Configure(ServiceEndpoint endpoint);
    }
}
