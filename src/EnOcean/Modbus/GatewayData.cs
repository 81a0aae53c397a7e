/*
 * Base for blocks of Modbus registers with a fixed start address and length. Equality compares the
 * register images that ToRegisters produces.
 */
using Nortaza.Gateway.IO;
using System;
using System.Linq;


namespace Nortaza.Gateway.EnOcean.Modbus
{
    public abstract class GatewayData : IEquatable<GatewayData>
    {
        protected GatewayData(IModbusMaster modbusMaster)
        {
            this.ModbusMaster = modbusMaster;
        }

        public abstract ushort StartAddress { get; }
        public abstract ushort NumberOfRegs { get; }

        protected IModbusMaster ModbusMaster { get; }

        public virtual ushort[] ToRegisters()
        {
            // Returns NumberOfRegs zeros, so equality through the base methods depends only on
            // length.
            return new ushort[NumberOfRegs];
        }

        public virtual void FromRegisters(ushort[] regs)
        {
            // Only checks the array length; no values are decoded here.
            Utility.CheckLengthThrow(regs, NumberOfRegs, nameof(regs));
        }

        public virtual bool Equals(GatewayData other)
        {
            var thisRegs = ToRegisters();
            var otherRegs = other.ToRegisters();

            return thisRegs.SequenceEqual(otherRegs);
        }
    }
}
