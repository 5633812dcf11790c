using System;
using System.Linq;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;


namespace Osci.Configuration
{
    /// <summary>
    /// Configures the maximum received message size in an endpoint configuration.
    /// </summary>
    public class MaxReceivedMessageSizeConfigurator : IEndpointConfigurator
    {
        /// <summary>
        /// Creates a new <see cref="MaxReceivedMessageSizeConfigurator" />.
        /// </summary>
        /// <param name="maxMessageSize">
        /// The maximum allowed size in bytes for an incoming response message.
        /// </param>
        public MaxReceivedMessageSizeConfigurator(int maxMessageSize)
        {
            // Zero and negative values are rejected here, so Configure never sets a non-positive
            // limit.
            if (maxMessageSize <= 0)
            {
                throw new ArgumentException("maxMessageSize must be a positive value.");
            }
            _max = maxMessageSize;
        }


        /// <summary>
        /// Applies the configuration to the specified endpoint.
        /// </summary>
        public void Configure(ServiceEndpoint endpoint)
        {
            // Bindings other than CustomBinding are left untouched.
            var customBinding = endpoint.Binding as CustomBinding;
            if (customBinding != null)
            {
                // Only the first transport element is changed. If the binding has none,
                // FirstOrDefault returns null and the next line throws NullReferenceException.
                var transportBindingElement = customBinding.Elements.OfType<TransportBindingElement>().FirstOrDefault();
                transportBindingElement.MaxReceivedMessageSize = _max;
            }
        }


        readonly int _max;
    }
}
