using System.IO;
using System.Xml;

namespace NORSAVAN.BuildTasks.Common
{
	internal class XmlHelper
	{

        /// <summary>
        /// Gets the XML document.
        /// </summary>
        /// <param name="file">The file.</param>
        internal static XmlDocument GetXmlDocument(FileInfo file)
        {
        	var document=new XmlDocument();
        	// With no resolver, external DTDs and entities are not fetched while loading.
        	document.XmlResolver = null;
            using (FileStream fileStream = file.OpenRead())
            {
                document.Load(fileStream);
			    fileStream.Close();
            }
        	return document;
        }

		/// <summary>
		/// Saves the XML document.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="document">The document.</param>
		internal static void SaveXmlDocument(FileInfo file, XmlDocument document)
		{
			// The existing file is deleted first, so the saved document fully replaces it rather
			// than being written over older, longer content.
			if(file.Exists)
			{
				file.Delete();
			}

			using(FileStream fileStream=file.Create())
			{
				document.Save(fileStream);
				fileStream.Close();
			}
		}
	}
}
