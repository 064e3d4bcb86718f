/*
 * Identifies the hardware model; Unknown is zero, so a default value reads as Unknown.
 */
namespace nHubLib.DeviceComms;

public enum ProductType
{
	Unknown = 0,
	nHubB = 1,
	nHubC = 2,
	nHubMini = 3
}
