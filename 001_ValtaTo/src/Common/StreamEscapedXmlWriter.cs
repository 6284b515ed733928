using System.Xml;

namespace ValtaTo.Common
{
    /// <summary>
    /// An XML writer over a StreamEscapedWriter, so escaped files are kept here too.
    /// </summary>
    public class StreamEscapedXmlWriter : XmlTextWriter
    {
        public StreamEscapedXmlWriter(StreamEscapedWriter writer)
            : base(writer)
        {
        }

        public static void WriteXmlDocument(XmlDocument doc, string fileName)
        {
            using (StreamEscapedWriter writer = new StreamEscapedWriter(fileName, false))
            using (StreamEscapedXmlWriter xmlWriter = new StreamEscapedXmlWriter(writer))
            {
                xmlWriter.Formatting = Formatting.Indented;
                doc.Save(xmlWriter);
            }
        }
    }
}
