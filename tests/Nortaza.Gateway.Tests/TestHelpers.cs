using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Nortaza.Gateway.Tests
{
    static class TestHelpers
    {
        public static ushort[] Range(ushort[] registers, int start, int count) => registers.Skip(start).Take(count).ToArray();

        // Serialises a gateway or its data with XmlSerializer and deserialises it again, as a caller saves and restores a configuration.
        public static T XmlCopy<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var xml = new StringWriter();
            serializer.Serialize(xml, value);
            return (T)serializer.Deserialize(new StringReader(xml.ToString()));
        }
    }
}
