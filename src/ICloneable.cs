/*
 * Generic copy contract whose covariant type parameter lets a clone be returned as a base type.
 */
namespace Nortaza.Gateway
{
    interface ICloneable<out T>
    {
        T Clone();
    }
}
