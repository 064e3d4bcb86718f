/*
 * Numbers every port from zero: In1 to In6 are 0 to 5, Out1 is 6, and Invalid is -1.
 */
namespace nHubLib;

public enum PortIndex
{
	Invalid = -1,
	In1, In2, In3, In4, In5, In6,
	Out1, Out2, Out3, Out4, Out5, Out6,
	Display,
	Nmea2000In, Nmea2000Out,
	EthernetIn, EthernetOut,
	GnssIn, GnssOut,
	MiniIn,
	MiniOutRx, MiniOutTx,
	MiniUart01Rx, MiniUart01Tx,
	MiniUart23Rx, MiniUart23Tx,
	MiniUart45Rx, MiniUart45Tx,
}
