namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    using Nortaza.Gateway.Utils;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>Utility functions for conversion.</summary>
    public static class ConvUtils
    {
        /// <summary>Casts ushort array to byte array.</summary>
        /// <param name="array">The array to cast.</param>
        /// <returns>A new array with casted values.</returns>
        public static byte[] CastUInt16ToUInt8Array(ushort[] array)
        {
            // A null array throws here, unlike StrToUInt16Array, which maps null to an empty
            // array.
            int count = array.Length;
            byte[] result = new byte[count];

            for (int index = 0; index < count; index++)
            {
                // The cast keeps only the low 8 bits, so 0x0141 becomes 0x41.
                result[index] = (byte)array[index];
            }

            return result;
        }

        /// <summary>Assembles device list from channel lists.</summary>
        /// <param name="rxChannels">Rx channel list.</param>
        /// <param name="txChannels">Tx channel list.</param>
        /// <returns>Device list.</returns>
        public static List<Device> GetDeviceList(IReadOnlyList<RxChannel> rxChannels, IReadOnlyList<TxChannel> txChannels)
        {
            var devices = new List<Device>();

            // One counter runs across both loops. Devices that receive come first, in order of
            // first sender, then devices that only transmit. For example, rx senders A, B, A and
            // tx destinations B, C give 0:A (2 rx), 1:B (1 rx, 1 tx), 2:C (1 tx).
            int i = 0;
            var rxList = new List<RxChannel>(rxChannels);
            // Each pass removes every channel with the first sender ID, so the list shrinks and
            // the loop ends.
            while (rxList.Count > 0)
            {
                var id = rxList[0].SenderID;
                var rxChs = new List<RxChannel>(from ch in rxList where ch.SenderID.Equals(id) select ch);
                foreach (var rxCh in rxChs)
                {
                    rxList.Remove(rxCh);
                }

                devices.Add(new Device(i++) { ID = id, RxChannels = rxChs });
            }

            // Working on a copy leaves the caller's list untouched.
            var txList = new List<TxChannel>(txChannels);
            foreach (var device in devices)
            {
                // A device that receives also gets the tx channels addressed to it. When none
                // match, its list is empty.
                device.TxChannels = new List<TxChannel>(from ch in txList where ch.DestinationID.Equals(device.ID) select ch);
                foreach (var txCh in device.TxChannels)
                {
                    txList.Remove(txCh);
                }
            }

            // What is left are destinations that have no rx channel, and each becomes a
            // transmit-only device.
            while (txList.Count > 0)
            {
                var id = txList[0].DestinationID;
                var txChs = new List<TxChannel>(from ch in txList where ch.DestinationID.Equals(id) select ch);
                foreach (var txCh in txChs)
                {
                    txList.Remove(txCh);
                }

                devices.Add(new Device(i++) { ID = id, TxChannels = txChs });
            }

            return devices;
        }

        /// <summary>Checks whether an id is a base id.</summary>
        /// <param name="id">The ID.</param>
        /// <returns>true if an id is a base id, otherwise false.</returns>
        public static bool IsBaseID(EnOceanID id)
        {
            // ID3, ID2 and ID1 must be 0xFF, and ID0 must be 1..127. FF FF FF 7F qualifies, but FF
            // FF FF 00 and FF FF FF 80 do not.
            if (id.ID3 != 0xff)
            {
                return false;
            }

            if (id.ID2 != 0xff)
            {
                return false;
            }

            if (id.ID1 != 0xff)
            {
                return false;
            }

            if (id.ID0 < 1 || id.ID0 > 127)
            {
                return false;
            }

            return true;
        }

        /// <summary>Converts a <see cref="Label"/> value to its <see cref="String"/> representation.</summary>
        /// <param name="value">The <see cref="Label"/> value.</param>
        /// <returns>The string representation.</returns>
        public static string LabelToStr(Label value)
        {
            // Only the first value.Length codes are used, and any later entries are ignored.
            var charCodes = value.Characters.GetRange(0, value.Length);
            int length = charCodes.Length;
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each code is taken directly as one UTF-16 unit, with no decoding.
                chars[i] = (char)charCodes[i];
            }

            return new string(chars);
        }
        
        /// <summary>Converts a <see cref="UInt16"/> value to an <see cref="Enum"/>.</summary>
        /// <param name="value">The <see cref="UInt16"/> value.</param>
        /// <typeparam name="T">The type of an enum.</typeparam>
        /// <returns>The converted value.</returns>
        public static T NumToEnum<T>(ushort value)
        {
            return NumToEnum<T>((int)value);
        }

        /// <summary>Returns the default enum value.</summary>
        /// <typeparam name="T">The type of an enum.</typeparam>
        /// <returns>The default enum value.</returns>
        public static T InitEnum<T>()
        {
            // This yields the value 0 even if the enum has no member named for 0.
            return NumToEnum<T>(0);
        }

        /// <summary>
        /// Returns the values of the specified enumeration type that are zero or greater.
        /// </summary>
        /// <typeparam name="T">The type of an enumeration, e.g. ErrorCode.</typeparam>
        /// <returns>An enumerable collection of the non-negative values of the enumeration.</returns>
        public static IEnumerable<T> GetEnumElementsFromZeroUp<T>()
        {
            Type type = typeof(T);
            // The method is not an iterator, so this check fails at the call rather than on
            // enumeration.
            if (!type.IsEnum)
            {
                throw new InvalidOperationException("The type parametr must be an Enum.");
            }

            // The enum must have int as its underlying type, because other underlying types fail
            // at Cast<int> once enumeration starts.
            return Enum.GetValues(type).Cast<int>().Where(n => n >= 0).Cast<T>();
        }

        /// <summary>Removes diacritism from characters.</summary>
        /// <param name="Text">The text.</param>
        /// <returns>The text without diacritism.</returns>
        public static string RemoveDiacritism(string Text)
        {
            if (Text == null)
            {
                return Text;
            }

            // FormD splits an accented letter into the base letter and a combining mark, e.g. "é"
            // into "e" plus U+0301.
            var normalizedString = Text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                char c = normalizedString[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }

            // Recomposing restores the composed form for characters that were not stripped.
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Converts a <see cref="UInt16"/> value to <see cref="String"/> representation.</summary>
        /// <param name="value">The <see cref="UInt16"/> value.</param>
        /// <returns>The string representation.</returns>
        public static string SignalStrengthToStr(ushort value)
        {
            // The value is shown as a negative magnitude, e.g. 75 gives " - 75 dBm" with a leading
            // space.
            return $" - {value} dBm";
        }

        /// <summary>Converts a <see cref="String"/> value to <see cref="UInt16"/> array.</summary>
        /// <param name="value">The <see cref="String"/> value.</param>
        /// <returns>The UInt16 array representation.</returns>
        public static ushort[] StrToUInt16Array(string value)
        {
            if (value == null)
            {
                return new ushort[0];
            }

            // Leading and trailing whitespace does not count toward the array length.
            value = value.Trim();

            var chars = value.ToCharArray();
            int count = chars.Length;
            ushort[] result = new ushort[count];

            for (int index = 0; index < count; index++)
            {
                // Each UTF-16 unit is stored as-is, so a surrogate pair takes two entries.
                result[index] = chars[index];
            }

            return result;
        }

        /// <summary>Converts a <see cref="UInt16"/> value to a <see cref="Version"/>.</summary>
        /// <param name="value">The <see cref="UInt16"/> value.</param>
        /// <returns>The converted <see cref="Version"/>.</returns>
        public static Version VersionFormRegs(ushort value)
        {
            // A register of 1203 gives Version 12.3, and Build and Revision stay undefined.
            return new Version(value / 100, value % 100);
        }

        /// <summary>Converts a <see cref="String"/> value to a <see cref="Version"/>.</summary>
        /// <param name="value">The <see cref="String"/> value.</param>
        /// <returns>The converted <see cref="Version"/>.</returns>
        public static Version VersionFromStr(string value)
        {
            // Remove leading V
            value = value.Remove(0, 1);
            // Parse needs at least major.minor. For example, "V12.03" gives 12.3, and a null or
            // empty input throws before this.
            return Version.Parse(value);
        }

        /// <summary>Converts a <see cref="Version"/> to a <see cref="UInt16"/> value.</summary>
        /// <param name="value">The <see cref="Version"/>.</param>
        /// <returns>The converted <see cref="UInt16"/> value.</returns>
        public static ushort VersionToRegs(Version value)
        {
            // This is the inverse of VersionFormRegs only for Minor 0..99 and results up to 65535,
            // since larger sums lose their high bits in the cast. For example, 12.3 gives 1203.
            return (ushort)((value.Major * 100) + value.Minor);
        }

        /// <summary>Converts a <see cref="Version"/> to a <see cref="String"/> value.</summary>
        /// <param name="value">The <see cref="Version"/>.</param>
        /// <returns>The converted <see cref="String"/> value.</returns>
        public static string VersionToStr(Version value)
        {
            if (value == null)
            {
                return "";
            }

            // Minor is padded to two digits, so 12.3 gives "V12.03", which VersionFromStr reads
            // back as 12.3.
            return $"V{value.Major}.{value.Minor:D2}";
        }

        /// <summary>Converts a <see cref="Int32"/> value to an <see cref="Enum"/>.</summary>
        /// <param name="value">The <see cref="Int32"/> value.</param>
        /// <typeparam name="T">The type of an enum.</typeparam>
        /// <returns>The converted value.</returns>
        public static T NumToEnum<T>(int value)
        {
            var enumType = typeof(T);

            // Can't use type constraints on value types, so have to do check like this
            if (enumType.BaseType != typeof(Enum))
            {
                throw new ArgumentException(nameof(T) + " must be of type System.Enum.");
            }

            // ToObject does not check that the value is defined, so an unknown number comes back
            // as an unnamed enum value.
            return (T)Enum.ToObject(enumType, value);
        }
    }
}
