/*
 * Describes each PortIndex value in four ways: a display name, a bit in an output mask, a bit in a
 * source mask, and membership tests for port families. Output masks use fixed bit positions chosen
 * per port. Source masks use the enum's own numeric value as the bit position, and
 * FindIndexInSourceMask turns a source mask back into a single port. The predicates build on each
 * other: IsOutput and IsSerialPort combine the narrower serial, Ethernet and NMEA2000 tests.
 */
using System;
using System.Net;

namespace nHubLib
{
    public static class PortUtilities
    {
        /// <summary>
        /// Any value not listed throws ArgumentOutOfRangeException rather than yielding a fallback
        /// name, including an integer cast to PortIndex that matches no member.
        /// </summary>
        public static string GetPortName(this PortIndex index)
        {
            return index switch
            {
                PortIndex.Invalid => "INVALID",
                PortIndex.In1 => "IN 1",
                PortIndex.In2 => "IN 2",
                PortIndex.In3 => "IN 3",
                PortIndex.In4 => "IN 4",
                PortIndex.In5 => "IN 5",
                PortIndex.In6 => "IN 6",
                PortIndex.Out1 => "OUT 1",
                PortIndex.Out2 => "OUT 2",
                PortIndex.Out3 => "OUT 3",
                PortIndex.Out4 => "OUT 4",
                PortIndex.Out5 => "OUT 5",
                PortIndex.Out6 => "OUT 6",
                PortIndex.Display => "DISPLAY",
                PortIndex.Nmea2000In => "NMEA2000 IN",
                PortIndex.Nmea2000Out => "NMEA2000 OUT",
                PortIndex.EthernetIn => "ETHERNET IN",
                PortIndex.EthernetOut => "ETHERNET OUT",
                PortIndex.GnssIn => "GNSS IN",
                PortIndex.GnssOut => "GNSS OUT",
                PortIndex.MiniIn => "MINI IN",
                PortIndex.MiniOutRx => "MINI OUT RX",
                PortIndex.MiniOutTx => "MINI OUT TX",
                PortIndex.MiniUart01Rx => "MINI01 RX",
                PortIndex.MiniUart01Tx => "MINI01 TX",
                PortIndex.MiniUart23Rx => "MINI23 RX",
                PortIndex.MiniUart23Tx => "MINI23 TX",
                PortIndex.MiniUart45Rx => "MINI45 RX",
                PortIndex.MiniUart45Tx => "MINI45 TX",
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        /// <summary>
        /// Out1 to Out6 take bits 0 to 5 by their distance from Out1, so Out3 gives 1 &lt;&lt; 2 =
        /// 4; this relies on those six members being consecutive in the enum. Bit 6 is not given to
        /// any port here. Every port without a case yields 0, which leaves a combined mask
        /// unchanged when OR-ed in. The ports given a bit are exactly those for which IsOutput is
        /// true.
        /// </summary>
        public static uint CreateOutputMask(PortIndex portIndex)
        {
            return portIndex switch
            {
                >= PortIndex.Out1 and <= PortIndex.Out6 => (uint) 1 << (portIndex - PortIndex.Out1),
                PortIndex.EthernetOut => (uint) 1 << 7,
                PortIndex.Nmea2000Out => (uint) 1 << 8,
                PortIndex.MiniOutTx => (uint) 1 << 9,
                PortIndex.MiniUart01Tx => (uint) 1 << 10,
                PortIndex.MiniUart23Tx => (uint) 1 << 11,
                PortIndex.MiniUart45Tx => (uint) 1 << 12,
                _ => 0, // Invalid or unsupported output
            };
        }

        /// <summary>
        /// The bit position is the port's underlying enum value, so a port with value 3 gives 8.
        /// Invalid yields 0, which can never match a set bit.
        /// </summary>
        public static uint CreateSourceMask(PortIndex portIndex)
        {
            return portIndex switch
            {
                PortIndex.Invalid => (uint) 0,
                _ => (uint) 1 << (int) portIndex
            };
        }

        public static PortIndex FindIndexInSourceMask(uint sourceMask)
        {
            // Enum.GetValues returns the members ordered by value, so when several bits are set
            // the lowest-valued matching port is returned. A mask with no matching bit, including
            // 0, yields Invalid.
            foreach(var item in Enum.GetValues<PortIndex>())
            {
                if ((sourceMask & CreateSourceMask(item)) != 0)
                {
                    return item;
                }
            }

            return PortIndex.Invalid;
        }

        public static uint IP2Uint(string ipAddress)
        {
            var ipBytes = IPAddress.Parse(ipAddress).GetAddressBytes();
            return BitConverter.ToUInt32(ipBytes);
        }

        public static bool IsSerialOutput(this PortIndex index)
        {
            return index switch
            {
                PortIndex.Out1 or PortIndex.Out2 or PortIndex.Out3 or PortIndex.Out4 or PortIndex.Out5 or PortIndex.Out6
                    or PortIndex.MiniOutTx
                    or PortIndex.MiniUart01Tx or PortIndex.MiniUart23Tx or PortIndex.MiniUart45Tx => true,
                _ => false
            };
        }

        public static bool IsNmea2000(this PortIndex index)
        {
            return index switch
            {
                PortIndex.Nmea2000In or PortIndex.Nmea2000Out => true,
                _ => false
            };
        }

        public static bool IsEthernet(this PortIndex index)
        {
            return index switch
            {
                PortIndex.EthernetIn or PortIndex.EthernetOut => true,
                _ => false
            };
        }

        public static bool IsOutput(this PortIndex index)
        {
            return index == PortIndex.EthernetOut || index.IsSerialOutput() || index == PortIndex.Nmea2000Out;
        }

        public static bool IsSerialInput(this PortIndex index)
        {
            return index switch
            {
                PortIndex.In1 or PortIndex.In2 or PortIndex.In3 or PortIndex.In4 or PortIndex.In5 or PortIndex.In6
                    or PortIndex.MiniIn or PortIndex.MiniOutRx or PortIndex.MiniUart01Rx or PortIndex.MiniUart23Rx
                    or PortIndex.MiniUart45Rx or PortIndex.GnssIn => true,
                _ => false
            };
        }

        public static bool IsSerialPort(this PortIndex index)
        {
            return index.IsSerialInput() || index.IsSerialOutput();
        }

        /// <summary>
        /// True exactly for the ports that IsSerialPort or IsNmea2000 accepts; Ethernet, Display,
        /// GnssOut and Invalid return false.
        /// </summary>
        public static bool IsNmeaPort(this PortIndex index)
        {
            return index switch
            {
                PortIndex.In1 or PortIndex.In2 or PortIndex.In3 or PortIndex.In4 or PortIndex.In5 or PortIndex.In6
                    or PortIndex.Out1 or PortIndex.Out2 or PortIndex.Out3 or PortIndex.Out4 or PortIndex.Out5 or PortIndex.Out6
                    or PortIndex.Nmea2000In or PortIndex.Nmea2000Out
                    or PortIndex.MiniIn or PortIndex.MiniOutRx or PortIndex.MiniUart01Rx or PortIndex.MiniUart23Rx
                    or PortIndex.MiniUart45Rx or PortIndex.GnssIn
                    or PortIndex.MiniOutTx or PortIndex.MiniUart01Tx or PortIndex.MiniUart23Tx or PortIndex.MiniUart45Tx
                    => true,
                _ => false,
            };
        }

        /// <summary>
        /// Holds every port named in GetPortName except Invalid, Display and GnssOut.
        /// </summary>
        public static PortIndex[] AllNHubPorts { get; } =
        [
            PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6,
            PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5, PortIndex.Out6,
            PortIndex.Nmea2000In, PortIndex.Nmea2000Out,
            PortIndex.EthernetIn, PortIndex.EthernetOut,
            PortIndex.MiniIn, PortIndex.MiniOutRx,
            PortIndex.MiniUart01Rx, PortIndex.MiniUart23Rx, PortIndex.MiniUart45Rx,
            PortIndex.GnssIn,
            PortIndex.MiniOutTx, PortIndex.MiniUart01Tx, PortIndex.MiniUart23Tx, PortIndex.MiniUart45Tx
        ];
    }
}
