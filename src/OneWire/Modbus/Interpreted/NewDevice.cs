/*
 * Models the new-device service registers of one line. The constructor picks the Line1 or Line2
 * register block and creates the 20 found-rom-code rows that belong to that line. Setting Command
 * writes the register at once, while volatile refreshes read the command, result and rom code back
 * from the registers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using Nortaza.Gateway.EnOcean.Modbus.EnOcModbus;

namespace Nortaza.Gateway.OneWire.Modbus.Interpreted
{
	[Serializable]
	public class NewDevice
	{
		#region Fields

		private readonly IRawOneWireModbusGateway rawData;

		/// <summary>
		/// Used when the parameterless constructor runs, so that RefreshVolatile has registers to
		/// read.
		/// </summary>
		private readonly NewDeviceData rd = NewDeviceData.Null;

		private readonly Collection<FoundRomCode> foundRomCodes = new Collection<FoundRomCode>();

		private Command _command;

		#endregion Fields

		#region Constructors

		public NewDevice()
		{
			RefreshVolatile();
		}

		public NewDevice(IRawOneWireModbusGateway rawData, Line line)
		{
			this.rawData = rawData;
			Line = line;
			switch (line)
			{
				case Line.Line1:
					rd = rawData.ServiceRegisters.NewDeviceLine1;
					break;

				case Line.Line2:
					rd = rawData.ServiceRegisters.NewDeviceLine2;
					break;

				default:
					// Only the two single lines have a register block here; any other value
					// throws.
					throw new ArgumentException("Only Line1 and Line2 value is supported.", "line");
			}
			FoundRomCodes = new ReadOnlyCollection<FoundRomCode>(foundRomCodes);

			AddChannels(line);
			RefreshVolatile();
		}

		#endregion Constructors

		#region Properties

		public Command Command
		{
			get { return _command; }
			set
			{
				rd.Command = value.Value;
				_command = value;
			}
		}

		public CommandResult CommandResult { get; set; }

		public RomCode RomCode { get; set; }

		public IReadOnlyList<FoundRomCode> FoundRomCodes { get; }

		public Line Line { get; }

		#endregion Properties

		#region Methods

		internal void OnDataRefreshed(object sender, DataRefreshedEventArgs e)
		{
			switch (e.EventType)
			{
				case DataRefreshedType.VolatileData:
					RefreshVolatile();
					break;
			}
		}

		private void AddChannels(Line line)
		{
			switch (line)
			{
				case Line.Line1:
					for (int i = 0; i < 20; i++)
					{
						foundRomCodes.Add(new FoundRomCode(rawData, i));
					}
					break;

				case Line.Line2:
					for (int i = 20; i < 40; i++)
					{
						foundRomCodes.Add(new FoundRomCode(rawData, i));
					}
					break;

				case Line.Both:
					AddChannels(Line.Line1);
					AddChannels(Line.Line2);
					break;

				default:
					break;
			}
		}

		private void RefreshVolatile()
		{
			// Assigned to the field rather than the property, so reading back does not write the
			// command register.
			_command = new Command(rd.Command);
			CommandResult = ConvUtils.NumToEnum<CommandResult>(rd.CommandResult);
			RomCode = Interpreted.RomCode.CreateFromRegisters(rd.RomCode);
		}

		public override string ToString()
		{
			// Command and result print as four-digit hex: command 0x0F05 with result 0 gives
			// "Command = 0x0F05; CommandResult = 0x0000", followed by the rom code.
			return string.Format("Command = 0x{0,0:X4}; CommandResult = 0x{1,0:X4}; RomCode = {2}", Command.Value, (UInt16)CommandResult, RomCode);
		}

		#endregion Methods
	}
}
