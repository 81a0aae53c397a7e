/*
 * Contract for a bool ConfigEquals comparison against another value of T.
 */
namespace Nortaza.Gateway.EnOcean.Modbus
{
    public interface IConfigEquatable<T>
    {
        bool ConfigEquals(T right);
    }
}
