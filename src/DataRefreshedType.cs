/*
 * Distinguishes refreshes of configuration data from refreshes of volatile runtime values.
 */
namespace Nortaza.Gateway
{
    public enum DataRefreshedType
    {
        ConfigData,
        VolatileData
    }
}
