/*
 * Holds a gateway's identity details for XML serialization. The hardware and software versions
 * live in Version properties that the serializer skips. They reach XML through string properties
 * that convert in both directions with ConvUtils, so setting either form updates the same stored
 * version.
 */
using System;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    [Serializable]
    public class GatewayInfo
    {
        [System.Xml.Serialization.XmlIgnore]
        public GatewayType GatewayType { get; set; } = GatewayType.Undefined;

        [System.Xml.Serialization.XmlElement("man")]
        public string       Manufacturer { get; set; }

        [System.Xml.Serialization.XmlElement("name")]
        public string       Name { get; set; }

        [System.Xml.Serialization.XmlElement("title")]
        public string       Title { get; set; }

        [System.Xml.Serialization.XmlElement("pid")]
        public int       PID { get; set; }

        /// <summary>
        /// The getter formats HWVersion as a string with three components. The setter parses the
        /// XML text back into HWVersion, so the "hw" element and HWVersion always hold one value.
        /// </summary>
        [System.Xml.Serialization.XmlElement("hw")]
        public string       HWVersionSer
        {
            get { return Modbus.EnOcModbus.ConvUtils.VersionToStr(HWVersion, 3); }
            set { HWVersion = Modbus.EnOcModbus.ConvUtils.VersionFromStr(value); }
        }

        [System.Xml.Serialization.XmlElement("sw")]
        public string       SWVersionSer
        {
            get { return Modbus.EnOcModbus.ConvUtils.VersionToStr(SWVersion, 3); }
            set { SWVersion = Modbus.EnOcModbus.ConvUtils.VersionFromStr(value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Version      HWVersion { get; set; } = Consts.InitVersion;

        [System.Xml.Serialization.XmlIgnore]
        public Version      SWVersion { get; set; } = Consts.InitVersion;

        [System.Xml.Serialization.XmlIgnore]
        public string       SerialNum { get; set; } = Consts.InitString;

        /// <summary>
        /// The XML element named "sn" carries DeviceID, while SerialNum itself is never written to
        /// XML.
        /// </summary>
        [System.Xml.Serialization.XmlElement("sn")]
        public string       DeviceID { get; set; } = Consts.InitString;

        [System.Xml.Serialization.XmlIgnore]
        public string       UUID { get; set; }
    }

    /// <summary>
    /// The underlying values are explicit, and GatewayInfo defaults to Undefined (0) until a type
    /// is set.
    /// </summary>
    public enum GatewayType
    {
        Undefined   = 0,
        EoBacMstp   = 701,
        EoBacIP     = 1101,
        EoModIP     = 1102,
    }

    public enum LEDIndication
    {
        Disabled  = 0,
        Enabled   = 1,
    }
}
