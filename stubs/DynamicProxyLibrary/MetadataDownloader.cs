// Replacement for the outside dynamic WCF proxy library: reads the metadata (WSDL and XML schemas)
// of a service from an http(s) URL or a file path, following wsdl:import and xsd:import/include.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel.Description;
using System.Xml;
using System.Xml.Schema;
using WsdlDescription = System.Web.Services.Description.ServiceDescription;

namespace DynamicProxyLibrary
{
	public class MetadataDownloader
	{
		private readonly List<MetadataSection> _metadata = new List<MetadataSection>();
		private readonly HashSet<string> _read = new HashSet<string>();

		public MetadataDownloader(string uri)
		{
			Uri location;
			if (!Uri.TryCreate(uri, UriKind.Absolute, out location))
				location = new Uri(Path.GetFullPath(uri));
			ReadWsdl(location);
		}

		public IEnumerable<MetadataSection> Metadata
		{
			get { return _metadata; }
		}

		private void ReadWsdl(Uri location)
		{
			if (!_read.Add(location.AbsoluteUri))
				return;
			WsdlDescription wsdl;
			using (var reader = Open(location))
				wsdl = WsdlDescription.Read(reader);
			_metadata.Add(MetadataSection.CreateFromServiceDescription(wsdl));
			foreach (System.Web.Services.Description.Import import in wsdl.Imports)
				ReadWsdl(new Uri(location, import.Location));
			foreach (XmlSchema schema in wsdl.Types.Schemas)
				ReadIncludedSchemas(location, schema);
		}

		private void ReadSchema(Uri location)
		{
			if (!_read.Add(location.AbsoluteUri))
				return;
			XmlSchema schema;
			using (var reader = Open(location))
				schema = XmlSchema.Read(reader, null);
			_metadata.Add(MetadataSection.CreateFromSchema(schema));
			ReadIncludedSchemas(location, schema);
		}

		private void ReadIncludedSchemas(Uri baseLocation, XmlSchema schema)
		{
			foreach (XmlSchemaExternal external in schema.Includes)
			{
				if (!string.IsNullOrEmpty(external.SchemaLocation))
					ReadSchema(new Uri(baseLocation, external.SchemaLocation));
			}
		}

		private static XmlReader Open(Uri location)
		{
			if (location.IsFile)
				return XmlReader.Create(location.LocalPath);
			var client = new WebClient();
			return XmlReader.Create(new MemoryStream(client.DownloadData(location)));
		}
	}
}
