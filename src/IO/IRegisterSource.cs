/*
 * A block of register values plus the address of its first register.
 */
namespace Nortaza.Gateway.IO
{
    public interface IRegisterSource
    {
        ushort StartAddress { get; }
        ushort[] Registers { get; }
    }
}
