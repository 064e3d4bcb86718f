/*
 * Manages the current device connection: supplies its link, reconfigures for a detected device,
 * reports I/O errors, disconnects, and says whether an NFC reader is in use.
 */
namespace nHubLib.USBComms;

using nHubLib.DeviceComms;
using Serilog;
using System;
using System.IO.Ports;
using System.Runtime.ExceptionServices;

public interface IConnectionManager : IDisposable
{
	DeviceInformation DeviceInformation { get; }

	IDeviceLink GetLink();

	void Disconnect();

	void ConfigureForDevice(DeviceInformation deviceInformation);

	void ReportIoException();

	bool UsingNfcReader { get; }
}
