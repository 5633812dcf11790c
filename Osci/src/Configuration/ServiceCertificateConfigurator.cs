using System;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

namespace Osci.Configuration
{
    /// <summary>
    /// Configures <see cref="ClientCredentials.ServiceCertificate" />.
    /// </summary>
    public class ServiceCertificateConfigurator : IClientCredentialsConfigurator
    {
        /// <summary>
        /// Creates a new <see cref="ServiceCertificateConfigurator" />.
        /// </summary>
        /// <param name="certificate">
        /// A <see cref="X509Certificate2" /> instance having the X.509 certificate
        /// of the service that needs to be called.
        /// </param>
        public ServiceCertificateConfigurator(X509Certificate2 certificate)
        {
            // Null is rejected here so that Configure never clears an existing default
            // certificate.
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            _certificate = certificate;
        }


        /// <summary>
        /// Applies the configuration to the specified credentials.
        /// </summary>
        public void Configure(ClientCredentials credentials)
        {
            // Overwrites any default service certificate set earlier; the last configurator
            // applied wins.
            credentials.ServiceCertificate.DefaultCertificate = _certificate;
        }


        readonly X509Certificate2 _certificate;
    }
}
