/*
 * Holds the production signature, MAC offset, timestamp and CRC as a plain value struct.
 */
namespace nHubLib;

public struct ProductionInfo
{
	public int signature;
	public int macOffset;
	public System.UInt32 timeStamp;
	public System.UInt32 crc;
}
