using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.ServiceModel.Channels;
using System.Xml.Schema;
using System.ServiceModel;
using Osci.Messaging.OsciTransport;


namespace Osci
{
    /// <summary>
    /// Provides available OSCI Transport Ports.
    /// Use method <see cref="UsePort" /> to select one Port.
    /// </summary>
    public class EndpointLocator
    {
        /// <summary>
        /// Creates a new <see cref="EndpointLocator" />.
        /// </summary>
        /// <param name="wsdlUri">
        /// URI/Path to WSDL file.
        /// </param>
        public EndpointLocator(string wsdlUri)
        {
            // The metadata is downloaded and parsed in the constructor, so a bad URI fails here
            // rather than later.
            if (string.IsNullOrEmpty(wsdlUri))
            {
                throw new ArgumentException("wsdlUri is null or the empty string.");
            }

            WsdlUri = wsdlUri;
            // This must run before Initialize, which reads the importer this call creates.
            ImportMetadata(wsdlUri);
            Initialize();
        }


        private void ImportMetadata(string wsdlUri)
        {
            var downloader = new DynamicProxyLibrary.MetadataDownloader(wsdlUri);
            this.Metadata = new MetadataText(downloader.Metadata);
            _importer = new WsdlImporter(this.Metadata.CreateMetadataSet());
        }


        private void Initialize()
        {

            // for each service desription
            foreach (System.Web.Services.Description.ServiceDescription serviceDescription in _importer.WsdlDocuments)
            {
                // for each service in description
                foreach (Service service in serviceDescription.Services)
                {
                    _services.Add(service);
                    // add each port to port collection
                    foreach (Port port in service.Ports)
                    {
                        _ports.Add(port);
                    }
                    // add each end point to end point collection, named after its port (Mono's
                    // importer does not give the endpoint the port's name)
                    foreach (Port port in service.Ports)
                    {
                        var serviceEndpoint = _importer.ImportEndpoint(port);
                        // Endpoints without a TypeOfBusinessScenario address header keep null here
                        // and cannot be selected by scenario.
                        TypeOfBusinessScenario tob = null;
                        // parsing TypeOfBusinessScenario
                        var scenarioHeader = 
                            serviceEndpoint.Address.Headers.FindHeader("TypeOfBusinessScenario", "http://www.osci.eu/ws/2008/05/transport");
                        if (scenarioHeader != null)
                        {
                            tob = TypeOfBusinessScenario.FromString(scenarioHeader.GetValue<string>());
                            // Contains relies on TypeOfBusinessScenario equality, so duplicates
                            // across endpoints are listed only once.
                            if(!_typeOfBusinessScenarios.Contains(tob))
                                _typeOfBusinessScenarios.Add(tob); // add unique
                        }
                        _endpoints.Add(new OsciEndpoint(service.Name, port.Name, tob));
                    }
                }
            }
        }


        private List<Service> _services = new List<Service>();
        public string WsdlUri { get; private set; }
        /// <summary>
        /// Gets all OSCI Transport <see cref="Service" />s.
        /// </summary>
        public IEnumerable<Service> Services { get { return _services; } }

        private List<Port> _ports = new List<Port>();
        /// <summary>
        /// Gets all OSCI Transport <see cref="Port" />s.
        /// </summary>
        public IEnumerable<Port> Ports { get { return _ports; } }

        private List<TypeOfBusinessScenario> _typeOfBusinessScenarios = new List<TypeOfBusinessScenario>();
        /// <summary>
        /// Gets all OSCI Transport <see cref="TypeOfBusinessScenario" />s.
        /// </summary>
        public IEnumerable<TypeOfBusinessScenario> TypeOfBusinessScenarios { get { return _typeOfBusinessScenarios; } }

        private List<OsciEndpoint> _endpoints = new List<OsciEndpoint>();
        /// <summary>
        /// Gets all OSCI Transport endpoints (combinations of <see cref="Service" />,
        /// <see cref="Port" /> and <see cref="TypeOfBusinessScenario" />.
        /// </summary>
        public IEnumerable<OsciEndpoint> Endpoints { get { return _endpoints; } }


        /// <summary>
        /// Selects (use) the specified port.
        /// </summary>
        /// <param name="port">
        /// Object instance of <see cref="Port" /> which will be used during execution.
        /// </param>
        public void UsePort(Port port)
        {
            // Contains compares by reference, so the Port must be one of the objects from Ports.
            if (!_ports.Contains(port))
                throw new ArgumentException("Unknown port.");

            // If the port is listed but none of its endpoints were imported, First throws
            // InvalidOperationException rather than ArgumentException.
            this.SelectedEndpoint = _endpoints.First(e => e.Service == port.Service.Name && e.Port == port.Name);
        }


        /// <summary>
        /// Selects (use) the specified port.
        /// </summary>
        /// <param name="serviceName">
        /// Service Name of port which will be used during execution.
        /// </param>
        /// <param name="portName">
        /// Port Name of port which will be used during execution.
        /// </param>
        public void UsePort(string serviceName, string portName)
        {
            // Count() enumerates the query again on each call; the filter is cheap, so this only
            // costs time.
            var endpoints = _endpoints.Where(e => e.Service == serviceName && e.Port == portName);
            if (endpoints.Count() == 0)
                throw new ArgumentException("Unknown port.");
            if (endpoints.Count() > 1)
                throw new ArgumentException("Ambiguous port name.");
            
            SelectedEndpoint = endpoints.First();
        }


        /// <summary>
        /// Selects (use) the specified Port.
        /// </summary>
        /// <param name="portName">
        /// The Name of Port which will be used during execution.
        /// </param>
        public void UsePort(string portName)
        {
            // Matches on port name alone, so the same port name under two services counts as
            // ambiguous.
            var endpoints = _endpoints.Where(e => e.Port == portName);
            if (endpoints.Count() == 0)
                throw new ArgumentException("Unknown port.");
            if (endpoints.Count() > 1)
                throw new ArgumentException("Ambiguous port name.");

            SelectedEndpoint = endpoints.First();
        }


        /// <summary>
        /// Selects (use) a port by specification of <see cref="TypeOfBusinessScenario" />.
        /// </summary>
        /// <param name="typeOfBusinessScenario">
        /// Obejct instance of <see cref="TypeOfBusinessScenario" />.
        /// </param>
        public void UseTypeOfBusinessScenario(string typeOfBusinessScenario)
        {
            if (string.IsNullOrEmpty(typeOfBusinessScenario))
                throw new ArgumentException("typeOfBusinessScenario is null or empty.");

            this.UseTypeOfBusinessScenario(TypeOfBusinessScenario.FromString(typeOfBusinessScenario));
        }


        /// <summary>
        /// Selects (use) a port by specification of <see cref="TypeOfBusinessScenario" />.
        /// </summary>
        /// <param name="typeOfBusinessScenario">
        /// Object instance of <see cref="TypeOfBusinessScenario" />.
        /// </param>
        public void UseTypeOfBusinessScenario(TypeOfBusinessScenario typeOfBusinessScenario)
        {
            if (typeOfBusinessScenario == null)
                throw new ArgumentNullException("typeOfBusinessScenario");

            // Uses the == operator of TypeOfBusinessScenario; if that type does not overload it,
            // this compares references and an instance made by FromString would never match.
            var endpoints = _endpoints.Where(e => e.TypeOfBusinessScenario == typeOfBusinessScenario);
            if (endpoints.Count() == 0)
                throw new ArgumentException("Unknown type of business scenario.");
            if (endpoints.Count() > 1)
                throw new ArgumentException("Ambiguous type of business scenario.");

            SelectedEndpoint = endpoints.First();
        }


        /// <summary>
        /// Gets the combination of Serivce and TypeOfBusinessScenario that was selected with the UsePort-methods.
        /// </summary>
        public OsciEndpoint SelectedEndpoint { get; private set; }

        private WsdlImporter _importer = null;
        internal MetadataText Metadata { get; private set; }
    }
}
