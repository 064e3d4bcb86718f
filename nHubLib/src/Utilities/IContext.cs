/*
 * Shared application context: the connection manager, the configuration with its needs-saving
 * flag, the application tag, and a crypto-key writer.
 */
namespace nHubLib.Utilities;

using nHubLib.USBComms;
using System;

public interface IContext
{
	IConnectionManager ConnectionManager { get; }

	bool ConfigNeedsSaving { get; set; }

	SystemConfiguration Configuration { get; }

	string ApplicationTag { get; }

	void WriteCryptoKey(ReadOnlySpan<byte> key);
}
