/*
 * Generic wrappers around XmlSerializer: one writes an object to a stream with caller-chosen
 * writer settings, the other reads one back and casts it to T.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Kim.Serializer;

public static class Serializer
{
    public static class XSerializer
    {
        public static void Serialize<T>(T obj, XmlWriterSettings settings, Stream output)
        {
            // Disposing the writer flushes the XML; CloseOutput defaults to false, so output stays
            // open.
            using var writer = XmlWriter.Create(output, settings);
            new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }

        public static T Deserialize<T>(Stream input)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(input)!;
        }
    }
}
