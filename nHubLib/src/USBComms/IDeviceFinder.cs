/*
 * Locates a device, possibly returning null, and reports whether connection should be attempted
 * automatically.
 */
using System.IO.Ports;

namespace nHubLib.USBComms;

public interface IDeviceFinder
{
	DeviceComms.DeviceInformation? FindDevice();

	bool AutomaticallyAttemptConnection { get; }
}
