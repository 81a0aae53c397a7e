/*
 * Three COV settings coded 1 to 3; zero is not a member.
 */
namespace Nortaza.Gateway.EnOcean.BacNet
{
    public enum COV
    {
        Off = 1,
        Local = 2,
        Global = 3,
    }
}
