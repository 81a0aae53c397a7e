/*
 * Plain data holders with no logic. GatewaySettings2 groups one Network, one EnOcean and one
 * Bacnet section. Metadata has no link to them in this code.
 */
namespace Nortaza.Gateway.EnOcean.BacNet
{
    public class Metadata
    {
        public string fName { get; set; }
        public string fDesc { get; set; }
        public string fType { get; set; }
        public string fVers { get; set; }
        /// <summary>
        /// Typed as object, so any value can be stored here, and readers must check its runtime
        /// type before using it.
        /// </summary>
        public object exportDate { get; set; }
        public string appName { get; set; }
        public string appVers { get; set; }
    }

    public class GatewaySettings2
    {
        /// <summary>
        /// All three sections are reference types that start as null, so callers must assign each
        /// one before reading its members.
        /// </summary>
        public Network  network  { get; set; }
        public EnOcean  enocean  { get; set; }
        public Bacnet   bacnet   { get; set; }
    }

    public class Network
    {
        public int    dhcp          { get; set; }
        public string ip            { get; set; }
        public string sn            { get; set; }
        public string gw            { get; set; }
        public string dns           { get; set; }
        public string mac           { get; set; }
    }

    public class EnOcean
    {
        public string id            { get; set; }
        public int    repeater      { get; set; }
    }

    public class Bacnet
    {
        public int    apduMaxLen    { get; set; }
        public int    apduRetries   { get; set; }
        public int    apduTimeout   { get; set; }
        public string objectName    { get; set; }
        public int    segmentation  { get; set; }
    }
}
