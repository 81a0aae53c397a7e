/*
 * An immutable 16-bit command word, with factories that check the channel number and index and
 * pack them into the word; equality and the hash follow the value.
 */
using System;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	public class Command
	{
		#region Constructors

		public Command(ushort value)
		{
			Value = value;
		}

		#endregion Constructors

		#region Properties

		public UInt16 Value { get; }

		#endregion Properties

		#region Methods

		public static Command GetDeleteCommand(int chNumber)
		{
			Utility.CheckChannelNumberThrow(chNumber);
			// The channel is added to the base: channel 5 gives 0x0F05.
			return new Command((UInt16)(0xF00 + chNumber));
		}

		public static Command GetFindAllCommand()
		{
			return new Command(0x7FF);
		}
		public static Command GetFindAllNewCommand()
		{
			return new Command(0x6FF);
		}

		public static Command GetFindNewCommand()
		{
			return new Command(0x5FF);
		}

		public static Command GetNullCommand()
		{
			return new Command(0x0000);
		}

		public static Command GetSaveFoundCommand(int chNumber, int index)
		{
			Utility.CheckChannelNumberThrow(chNumber);
			Utility.CheckIndexNumberThrow(index);
			// The index is shifted into the upper byte and the channel sits in the lower byte:
			// channel 3 with index 2 gives 0x8000 + 0x200 + 3 = 0x8203.
			return new Command((UInt16)(0x8000 + (index << 8) + chNumber));
		}

		public static Command GetSaveNewCommand(int chNumber)
		{
			Utility.CheckChannelNumberThrow(chNumber);
			// Channel 7 gives 0x900 + 7 = 0x0907.
			return new Command((UInt16)(0x900 + chNumber));
		}

		public override bool Equals(object obj)
		{
			if ((object)this == obj)
			{
				return true;
			}
			var other = obj as Command;
			return (other != null) && (Value == other.Value);
		}

		public override int GetHashCode()
		{
			// The value itself is the hash, so equal commands always hash equally.
			return Value;
		}

		public override string ToString()
		{
			// Four-digit uppercase hex, so 0xF05 prints as "0x0F05".
			return String.Format("0x{0,0:X4}", Value);
		}

		public static bool operator ==(Command left, Command right)
		{
			// Casting to object avoids calling this operator recursively; two nulls compare equal.
			if (((object)left) == null)
			{
				return (((object)right) == null);
			}
			return left.Equals(right);
		}

		public static bool operator !=(Command left, Command right)
		{
			return !(left == right);
		}

		#endregion Methods
	}
}
