using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace Vellalor.Utilities;


public static class Xml
{
    public static XmlElement Serialize<T>(T obj)
    {
        var serializer = new XmlSerializer(typeof(T));

        using var stringWriter = new StringWriter();
        // The XmlWriter must be disposed before reading the StringWriter, otherwise buffered
        // output may be missing.
        using (var xmlWriter = XmlWriter.Create(stringWriter))
        {
            serializer.Serialize(xmlWriter, obj);
        }

        string xmlString = stringWriter.ToString();

        var doc = new XmlDocument();
        doc.LoadXml(xmlString);

        return doc.DocumentElement!;
    }


    public static T Deserialize<T>(XmlElement xmlElement)
    {
        // Overriding the root with the element's own name and namespace lets elements not named
        // after T deserialize.
        var xmlRoot = new XmlRootAttribute
        {
            ElementName = xmlElement.LocalName,
            Namespace = xmlElement.NamespaceURI,
        };

        var serializer = new XmlSerializer(typeof(T), xmlRoot);

        using var reader = new XmlNodeReader(xmlElement);
        return (T)serializer.Deserialize(reader)!;
    }
}
