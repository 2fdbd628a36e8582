using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace Vellalor.Utilities;


public static class Xml
{
    // The framework does not cache a serializer built with a root override, and each one loads an
    // assembly that is never unloaded, so they are kept here by type and root.
    private static readonly ConcurrentDictionary<(Type, string, string), XmlSerializer> Serializers = new();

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

        var doc = new XmlDocument();
        doc.LoadXml(stringWriter.ToString());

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

        var serializer = Serializers.GetOrAdd((typeof(T), xmlRoot.ElementName, xmlRoot.Namespace), _ => new XmlSerializer(typeof(T), xmlRoot));

        using var reader = new XmlNodeReader(xmlElement);
        return (T)serializer.Deserialize(reader)!;
    }
}
