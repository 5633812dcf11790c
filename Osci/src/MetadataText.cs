/*
 * Holds a metadata set as XML text so that fresh MetadataSet instances can be rebuilt from it
 * later by parsing that text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;

[assembly: CLSCompliant(true)]
namespace Osci
{
	internal class MetadataText
	{
		private readonly string _metadata;

		public MetadataText (IEnumerable<MetadataSection> metadata)
		{
			var sb = new StringBuilder();
			using (XmlWriter xmlWriter = XmlWriter.Create(sb))
			{
				var metadataSet = new MetadataSet(metadata);
				metadataSet.WriteTo(xmlWriter);
				xmlWriter.Flush();
				// The text is taken only after Flush so that all buffered writer output is already
				// in the builder.
				_metadata = sb.ToString();
				xmlWriter.Close();
			}
		}

		public MetadataSet CreateMetadataSet()
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(_metadata)))
			{
				return MetadataSet.ReadFrom(reader);
			}
		}
	}
}
