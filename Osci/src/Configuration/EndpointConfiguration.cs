using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using System.Collections;

namespace Osci.Configuration
{
    /// <summary>
    /// Holds configurators for preparing a <see cref="ChannelFactory" /> for talking
    /// with a service.
    /// </summary>
    /// <remarks>
    /// Is usually a property of an instance of an OSCI proxy type.
    /// </remarks>
    public class EndpointConfiguration : IEnumerable
    {
        /// <summary>
        /// Adds the specified configurator.
        /// </summary>
        /// <param name="endpointConfigurator">
        /// Some configurator that configures an endpoint of a channel factory.
        /// </param>
        public void Add(IEndpointConfigurator endpointConfigurator)
        {
            // Null is rejected so that later enumeration can call Configure without checking.
            if (endpointConfigurator == null)
            {
                throw new ArgumentNullException("endpointConfigurator");
            }

            _endpointConfigurators.Add(endpointConfigurator);
        }


        /// <summary>
        /// Adds the specified configurator.
        /// </summary>
        /// <param name="credentialsConfigurator">
        /// Some configurator that configures the client credentials of a channel factory.
        /// </param>
        public void Add(IClientCredentialsConfigurator credentialsConfigurator)
        {
            // The two Add overloads allow collection-initializer syntax for both configurator
            // kinds.
            if (credentialsConfigurator == null)
            {
                throw new ArgumentNullException("credentialsConfigurator");
            }

            _credentialsConfigurators.Add(credentialsConfigurator);
        }


        internal IEnumerable<IEndpointConfigurator> EndpointConfigurators
        {
            get
            {
                // Returns the live list, so later Add calls are visible to anyone already holding
                // this value.
                return _endpointConfigurators;
            }
        }


        internal IEnumerable<IClientCredentialsConfigurator> CredentialsConfigurators
        {
            get
            {
                return _credentialsConfigurators;
            }
        }


        /// <summary>
        /// Returns an enumerator that iterates through the configurators.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // all configurators are inherited from IEndpointConfigurator or
            // IClientCredentialsConfigurator and have no method IEnumerable.GetEnumerator
            // so we can treat them syntactically equal
            var enumerable = _endpointConfigurators.Cast<object>().Concat(_credentialsConfigurators);

            // Enumeration yields all endpoint configurators first, then all credentials
            // configurators, each in the order they were added. It exists so collection
            // initializers compile.
            return enumerable.GetEnumerator();
        }


        readonly List<IEndpointConfigurator> _endpointConfigurators = new List<IEndpointConfigurator>();
        readonly List<IClientCredentialsConfigurator> _credentialsConfigurators = new List<IClientCredentialsConfigurator>();
    }
}
