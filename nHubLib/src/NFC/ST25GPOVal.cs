/*
 * GPO output values; PulseLow sets the top bit, 0x80.
 */
namespace nHubLib.NFC;

public enum ST25GPOVal
{
	PullToZero = 0,
	ReleaseToHiZ = 1,
	PulseLow = 0x80
}
