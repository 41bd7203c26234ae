/*
 * Turns an object into XML text with an XmlSerializer built for the given type, which must
 * describe data or serialization throws.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace XMLManager
{
    public static class XMLGenerator
    {
        public static string CreateXMLString(object data, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                return writer.ToString();
            }
        }
    }
}
