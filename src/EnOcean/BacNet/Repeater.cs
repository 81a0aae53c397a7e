/*
 * Repeater modes coded 1 to 3, where 1 means off.
 */
namespace Nortaza.Gateway.EnOcean.BacNet
{
    public enum Repeater
    {
        Off = 1,
        OnLevel1 = 2,
        OnLevel2 = 3,
    }
}
