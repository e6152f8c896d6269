using System.IO;
using System.Xml.Serialization;

namespace Utilities
{
    /// <summary>
    /// Public properties to and from XML through XmlSerializer.
    /// </summary>
    public static class XmlUtils
    {
        public static string ToXml(object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                // The runtime type is what gets serialized, so value must not be null.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                // StringWriter is UTF-16, so the XML declaration names utf-16.
                return writer.ToString();
            }
        }

        public static T LoadFromXMLString<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
