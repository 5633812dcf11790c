using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Osci.Messaging.Core;
using Osci.ProxyTypes.OsciTransport;

namespace Osci.Messaging.OsciTransport
{
    public class X509TokenInfo : FacadeType<ProxyTypes.OsciTransport.X509TokenInfo>, IEnumerable<X509TokenApplication>
    {
        private List<X509TokenApplication> _tokenApplication;

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenInfo"/> class.
        /// </summary>
        /// <param name="certificate">the certificate to utilize</param>
        /// <param name="tokenApplications">indicates how the certificate is used</param>
        public X509TokenInfo(X509Certificate2 certificate, params X509TokenApplication[] tokenApplications)
            : this(certificate, (IEnumerable<X509TokenApplication>)tokenApplications) { }

        /// <summary>
        /// Holds the certificate used to produce the XML written to Inner.X509Data; it is never
        /// filled from Inner.
        /// </summary>
        private readonly KeyInfoX509Data _x509Data = new KeyInfoX509Data();


        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenInfo"/> class.
        /// </summary>
        /// <param name="certificate">the certificate to utilize</param>
        /// <param name="tokenApplications">indicates how the certificate is used</param>
        public X509TokenInfo(X509Certificate2 certificate, IEnumerable<X509TokenApplication> tokenApplications)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            // Applications are added before the certificate, so a null applications sequence
            // throws before any state is set.
            AddTokenApplications(tokenApplications);

            Certificate = certificate;

            // generate unique id
            Id = new UniqueId().ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="X509TokenInfo"/> class
        /// (used by the MessagingTypeConverter).
        /// </summary>
        internal X509TokenInfo() { }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public string Id
        {
            get { return Inner.Id; }
            set { Inner.Id = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is validated.
        /// </summary>
        public bool IsValidated
        {
            get { return Inner.validated; }
            set { Inner.validated = value; }
        }

        /// <summary>
        /// Gets the certificate.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                // An instance built by the converter loads the certificate from Inner.X509Data.
                if (_x509Data.Certificates == null && Inner.X509Data != null)
                    _x509Data.LoadXml(Inner.X509Data);
                if (_x509Data.Certificates == null
                    || _x509Data.Certificates.Count == 0)
                    return null;
                return (X509Certificate2)_x509Data.Certificates[0];
            }
            set
            {
                // Clearing first keeps at most one certificate, so the getter always returns the
                // last one that was set.
                if (_x509Data.Certificates != null)
                    _x509Data.Certificates.Clear();
                _x509Data.AddCertificate(value);
                // The XML is produced again after every change so that Inner reflects the current
                // certificate.
                Inner.X509Data = _x509Data.GetXml();
            }
        }


        /// <summary>
        /// Gets the type of the token application.
        /// </summary>
        public IEnumerable<X509TokenApplication> TokenApplication
        {
            get
            {
                InitializeTokenApplication();
                return _tokenApplication;
            }
        }

        /// <summary>
        /// Adds the token application to the internal list.
        /// </summary>
        public void AddTokenApplication(X509TokenApplication tokenApplication)
        {
            if (tokenApplication == null)
                throw new ArgumentNullException("tokenApplication");

            // Loading from Inner first keeps any applications that were already present in the
            // proxy.
            InitializeTokenApplication();

            _tokenApplication.Add(tokenApplication);
            // The proxy array and the cached list grow together by one entry each; duplicates are
            // not checked.
            Inner.TokenApplication =
                ArrayHelper.CreateExpanded<X509TokenInfoTokenApplication>(
                    Inner.TokenApplication, tokenApplication.Inner);
        }

        /// <summary>
        /// Adds a range of token applications to the internal list.
        /// </summary>
        public void AddTokenApplications(IEnumerable<X509TokenApplication> tokenApplications)
        {
            if (tokenApplications == null)
                throw new ArgumentNullException("tokenApplications");

            foreach (X509TokenApplication each in tokenApplications)
                AddTokenApplication(each);
        }

        /// <summary>
        /// Adds a range of token applications to the internal list.
        /// </summary>
        public void AddTokenApplications(params X509TokenApplication[] tokenApplications)
        {
            AddTokenApplications((IEnumerable<X509TokenApplication>)tokenApplications);
        }

        /// <summary>
        /// Adds the token application to the internal list.
        /// </summary>
        public void Add(X509TokenApplication tokenApplication)
        {
            AddTokenApplication(tokenApplication);
        }

        private void InitializeTokenApplication()
        {
            if (_tokenApplication == null)
            {
                // Each proxy entry is wrapped once and then cached.
                _tokenApplication = Inner.TokenApplication == null
                    ? new List<X509TokenApplication>()
                    : Inner.TokenApplication.Select(
                        a => (X509TokenApplication)CreateInstance(typeof(X509TokenApplication), a)).ToList();
            }
        }

        public IEnumerator<X509TokenApplication> GetEnumerator()
        {
            InitializeTokenApplication();

            return _tokenApplication.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
