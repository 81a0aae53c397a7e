/*
 * Holds an eight-byte ROM code (a family byte, six ID bytes and a CRC byte) and converts it
 * between those bytes, a 16-digit hexadecimal string and four registers. Each register carries two
 * bytes, high byte first, in the same order as the string, so register 0x2811 gives Family 0x28
 * and ID5 0x11. Equality compares the register images, and == adds null handling on top.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;


namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
    public class RomCode
    {
        /// <summary>
        /// Built once and shared; it requires exactly 16 hex digits with no separators.
        /// </summary>
        private static readonly Regex validator = new Regex("^([a-fA-F0-9]{16})$");

        public static readonly RomCode Max = new RomCode(255, 255, 255, 255, 255, 255, 255, 255);
        public static readonly RomCode Min = new RomCode(0, 0, 0, 0, 0, 0, 0, 0);

        public static RomCode CreateFromRegisters(ushort[] regs)
        {
            Nortaza.Gateway.EnOcean.Modbus.Utility.CheckLengthThrow(regs, 4, nameof(regs));
            var romCode = new RomCode(
                (byte)(regs[0] >> 8),
                (byte)regs[0],
                (byte)(regs[1] >> 8),
                (byte)regs[1],
                (byte)(regs[2] >> 8),
                (byte)regs[2],
                (byte)(regs[3] >> 8),
                (byte)regs[3]);

            InterpreterInstructionsDatabase.GetNullInstructions();

            return romCode;
        }

        public static RomCode Parse(string value)
        {
            // Checked first so that every Substring below has 16 characters to read.
            if(!validator.IsMatch(value))
            {
                throw new ArgumentException("Wrong RomCode string. It must be a hexadecimal number from 0000000000000000 to FFFFFFFFFFFFFFFF.");
            }

            // Pairs are read left to right, so the first pair is Family and the last is Crc.
            return new RomCode(
                byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(4, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(6, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(8, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(10, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(12, 2), NumberStyles.HexNumber),
                byte.Parse(value.Substring(14, 2), NumberStyles.HexNumber));
        }

        public static bool TryParse(string value, out RomCode result)
        {
            // Any exception, including the one a null value causes in the regex, yields false and
            // a null result.
            try
            {
                result = Parse(value);
                return true;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
        }

        public byte Family { get; }
        public byte ID5 { get; }
        public byte ID4 { get; }
        public byte ID3 { get; }
        public byte ID2 { get; }
        public byte ID1 { get; }
        public byte ID0 { get; }
        public byte Crc { get; }

        /// <summary>
        /// Leaves all eight bytes at 0, because the properties are getter-only.
        /// </summary>
        public RomCode()
        { }

        public RomCode(byte family, byte id5, byte id4, byte id3, byte id2, byte id1, byte id0, byte crc)
        {
            Family = family;
            ID5 = id5;
            ID4 = id4;
            ID3 = id3;
            ID2 = id2;
            ID1 = id1;
            ID0 = id0;
            Crc = crc;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as RomCode;

            // A null or non-RomCode argument is unequal; otherwise the eight bytes are compared
            // through their register form.
            return other != null && ToRegisters().SequenceEqual(other.ToRegisters());
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // FNV-1 style: starts from the offset basis, and for each byte in string order
                // multiplies by the prime and then XORs in the byte; unchecked lets the
                // multiplication wrap instead of throwing.
                int hashValue = (int)0x811c9dc5;
                hashValue = (hashValue * 0x1000193) ^ Family;
                hashValue = (hashValue * 0x1000193) ^ ID5;
                hashValue = (hashValue * 0x1000193) ^ ID4;
                hashValue = (hashValue * 0x1000193) ^ ID3;
                hashValue = (hashValue * 0x1000193) ^ ID2;
                hashValue = (hashValue * 0x1000193) ^ ID1;
                hashValue = (hashValue * 0x1000193) ^ ID0;
                hashValue = (hashValue * 0x1000193) ^ Crc;
                return hashValue;
            }
        }

        public override string ToString()
        {
            return $"{Family:X2}{ID5:X2}{ID4:X2}{ID3:X2}{ID2:X2}{ID1:X2}{ID0:X2}{Crc:X2}";
        }

        public ushort[] ToRegisters()
        {
            // Inverse of CreateFromRegisters, so Family 0x28 and ID5 0x11 give 0x2811.
            return new[]
            {
                (ushort)((Family << 8) + ID5),
                (ushort)((ID4 << 8) + ID3),
                (ushort)((ID2 << 8) + ID1),
                (ushort)((ID0 << 8) + Crc)
            };
        }

        public static bool operator ==(RomCode left, RomCode right)
        {
            // Two null references are equal, and a null left against a non-null right is not.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(RomCode left, RomCode right)
        {
            return !(left == right);
        }
    }
}
