using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;

namespace Osci.Configuration
{
	/// <summary>
	/// Sets an <see cref="EndpointIdentity"/> for an STS endpoint address.
	/// </summary>
	public class StsEndpointIdentityConfigurator : IEndpointConfigurator
	{
		private readonly EndpointIdentity _identity;

		/// <summary>
		/// Initializes a new instance of the <see cref="StsEndpointIdentityConfigurator"/> class.
		/// </summary>
		/// <param name="identity">The <see cref="EndpointIdentity"/>.</param>
		public StsEndpointIdentityConfigurator(EndpointIdentity identity)
		{
			if (identity == null)
			{
				throw new ArgumentNullException("identity");
			}
			
			_identity = identity;
		}

		#region IEndpointConfigurator Members

		/// <summary>
		/// Configures the identity of the STS endpoint.
		/// </summary>
		/// <param name="endpoint">The OSCI endpoint.</param>
		public void Configure(ServiceEndpoint endpoint)
		{
			// Throws InvalidCastException when the endpoint binding is not a CustomBinding.
			Configure((CustomBinding)endpoint.Binding);
		}

		#endregion

		private void Configure(CustomBinding binding)
		{
			// Bindings without a symmetric security element or an issued-token protection token
			// are left unchanged.
			SymmetricSecurityBindingElement securityBindingElement = binding.Elements.OfType<SymmetricSecurityBindingElement>().FirstOrDefault();
			if (securityBindingElement != null)
			{
				var issuedSecurityTokenParameters = securityBindingElement.ProtectionTokenParameters as IssuedSecurityTokenParameters;
				if (issuedSecurityTokenParameters != null)
				{
					EndpointAddress address = issuedSecurityTokenParameters.IssuerAddress;
					// EndpointAddress is immutable, so a new address keeps the URI and headers and
					// swaps only the identity.
					issuedSecurityTokenParameters.IssuerAddress = new EndpointAddress(address.Uri, _identity, address.Headers);
				}
			}
		}
	}
}
