using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Nortaza.Gateway.Tests
{
    static class TestHelpers
    {
        public static ushort[] Range(ushort[] registers, int start, int count) => registers.Skip(start).Take(count).ToArray();

        // Serialises the gateway with XmlSerializer and deserialises it again, as a caller saves and restores a configuration.
        public static IGateway XmlCopy<TGateway>(TGateway gateway)
        {
            var serializer = new XmlSerializer(typeof(TGateway));
            var xml = new StringWriter();
            serializer.Serialize(xml, gateway);
            return (IGateway)serializer.Deserialize(new StringReader(xml.ToString()));
        }
    }
}
