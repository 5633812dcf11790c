/*
 * Turns either an XML-serializable object or the current node of an XmlReader into a new
 * MemoryStream positioned at 0. Both paths write into a scratch MemoryStream, rewind it and copy
 * it into a second stream, which is the only stream returned. The scratch stream and its writer
 * are released in finally blocks. CreateReaderFrom wraps the object path in a StreamReader and
 * disposes the stream if wrapping fails.
 */
namespace Osci.Messaging.Serialization
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    public static class XmlStream
    {
        public static Stream CreateFrom(object xmlSerializable, bool omitXmlDeclaration)
        {
            if (xmlSerializable == null)
            {
                throw new ArgumentNullException("xmlSerializable");
            }

            // The serializer is built for the runtime type, so a derived object serializes with
            // its own members.
            var serializer = new XmlSerializer(xmlSerializable.GetType());
            var settings = new XmlWriterSettings { OmitXmlDeclaration = omitXmlDeclaration };

            Stream stream = null;
            XmlWriter xw = null;
            try
            {
                stream = new MemoryStream();
                xw = XmlWriter.Create(stream, settings);
                // Serialize flushes the writer, so the buffer is complete before it is copied.
                serializer.Serialize(xw, xmlSerializable);

                var outStream = new MemoryStream();
                // CopyTo reads from the current position, which is at the end after writing, so
                // the stream is rewound first.
                stream.Position = 0;
                stream.CopyTo(outStream);
                // The copy is rewound as well, so the caller reads from the start.
                outStream.Position = 0;
                return outStream;
            }
            finally
            {
                if (xw != null)
                {
                    xw.Close();
                }
                else if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        public static StreamReader CreateReaderFrom(object xmlSerializable, bool omitXmlDeclaration)
        {
            Stream stream = null;
            try
            {
                stream = CreateFrom(xmlSerializable, omitXmlDeclaration);
                // If this succeeds, the stream is wrapped by the returned StreamReader and
                // released along with it.
                return new StreamReader(stream);
            }
            catch
            {
                // If the stream was created but wrapping it failed, it is disposed here and the
                // original exception is rethrown.
                if (stream != null)
                {
                    stream.Dispose();
                }

                throw;
            }
        }

        public static Stream CreateFrom(XmlReader xmlReader)
        {
            if (xmlReader == null)
            {
                throw new ArgumentNullException("xmlReader");
            }

            Stream stream = null;
            StreamWriter sw = null;
            try
            {
                stream = new MemoryStream();
                sw = new StreamWriter(stream);

                // Consumes the current node and its subtree from the caller's reader, moving the
                // reader past it; a reader that has not been read yet (as Mono's message body
                // reader) is first moved to its content.
                xmlReader.MoveToContent();
                // ReadOuterXml returns the node with its own start and end tags; the StreamWriter
                // writes it with its default UTF-8 encoding.
                string content = xmlReader.ReadOuterXml();
                sw.Write(content);
                // Flush moves the buffered characters into the MemoryStream before it is rewound;
                // without it, the copy could be empty or cut short.
                sw.Flush();

                var outStream = new MemoryStream();
                stream.Position = 0;
                stream.CopyTo(outStream);
                outStream.Position = 0;
                return outStream;
            }
            finally
            {
                // Disposing the StreamWriter also disposes the MemoryStream it wraps, so the
                // stream is disposed directly only when the writer was never created.
                if (sw != null)
                {
                    sw.Dispose();
                }
                else if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

    }
}
