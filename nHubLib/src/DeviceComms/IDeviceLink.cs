/*
 * Abstracts reading and writing byte blocks at numeric device addresses over a connection that
 * must be disposed.
 */
namespace nHubLib.DeviceComms;

public interface IDeviceLink : IDisposable
{
	byte[] Read(int startAddress, int length);

	void Write(int startAddress, byte[] data);
}
