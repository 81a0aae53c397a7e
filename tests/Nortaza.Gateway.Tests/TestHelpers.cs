using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Nortaza.Gateway.IO;

namespace Nortaza.Gateway.Tests
{
    /// <summary>
    /// Helpers shared by the gateway tests.
    /// </summary>
    static class TestHelpers
    {
        /// <summary>
        /// Returns fewer than count values when the range runs past the end of the array.
        /// </summary>
        public static ushort[] Range(ushort[] registers, int start, int count) => registers.Skip(start).Take(count).ToArray();

        // Serialises a gateway or its data with XmlSerializer and deserialises it again, as a caller saves and restores a configuration.
        public static T XmlCopy<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            var xml = new StringWriter();
            serializer.Serialize(xml, value);
            // XmlSerializer needs T to have a public parameterless constructor and public
            // read/write members to rebuild it.
            return (T)serializer.Deserialize(new StringReader(xml.ToString()));
        }

        // A Modbus master whose first requests (reads and writes) fail, as on a broken line.
        public class FailingMaster : IModbusMaster
        {
            readonly IModbusMaster inner;
            int failures;

            public FailingMaster(IModbusMaster inner, int failures)
            {
                this.inner = inner;
                this.failures = failures;
            }

            void Fail()
            {
                // The post-decrement lets exactly the given number of calls throw; after that
                // failures goes negative and every call passes. A failed call never reaches the
                // inner master, so no registers change.
                if (failures-- > 0) throw new IOException("line broken");
            }

            public ushort[] Send03(ushort startAddress, ushort numberOfPoints)
            {
                Fail();
                return inner.Send03(startAddress, numberOfPoints);
            }

            public void Send06(ushort registerAddress, ushort data) { Fail(); inner.Send06(registerAddress, data); }
            public void Send16(ushort startAddress, ushort[] data) { Fail(); inner.Send16(startAddress, data); }
        }
    }
}
