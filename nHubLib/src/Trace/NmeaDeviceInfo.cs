/*
 * Holds what is known of one NMEA 2000 device: the 64-bit ISO name, manufacturer and class come
 * from an address claim, and the description and serial from product information.
 */
using System;
using Industrial2K;

namespace nHubLib.Trace
{
    public class NmeaDeviceInfo
    {
        public byte Address { get; set; }
        public ulong IsoName { get; set; }
        public string DeviceLabel { get; set; } = "-";
        public string IsoNameString => $"{IsoName:X16}";
        /// <summary>
        /// The instance id is bits 32–39 of the name, and the unique part is the low 21 bits, shown
        /// in decimal and hex: 0x1ABCD gives "109517/0x1abcd".
        /// </summary>
        public int InstanceId => (int)((IsoName >> 32) & 0xFF);
        private uint UniquePart => (uint)(IsoName & 0x1FFFFF);
        public string Unique => $"{UniquePart}/0x{UniquePart:x}";
        public string Manufacturer { get; set; }
        public string Class { get; set; }
        public string Description { get; set; }
        public string Serial { get; set; }
        public DateTime LastRx { get; set; }

        public void AddAddressClaim(NMEA2000Message message)
        {
            // Reads the first eight data bytes as the name; shorter data makes BitConverter throw.
            IsoName = BitConverter.ToUInt64(message.Data.Span);
            Manufacturer = message.GetLookupValue(1);
            Class = message.GetLookupValue(6);
        }

        public void AddProductInfo(NMEA2000Message message)
        {
            Description = message.GetFieldText(2);
            Serial = message.GetFieldText(5);
        }

    }
}
