namespace nHubLib.Firmware;

/// <summary>
/// Feature switches per product; the editor consults these to show or hide functions.
/// </summary>
public interface IEditorCapabilities
{
	string ProductName { get; }
	string Copyright { get; }
	bool AllowWebUpdate { get; }
	bool AllowNmeaPortConfiguration { get; }
	bool ShowSelfTestPage { get; }
	bool AllowDocumentationSave { get; }
	bool AllowBootloaderUpdate { get; }
	bool AllowNDisplayUpdate { get; }
	bool RestrictedFirmwareUpdates { get; }
	bool AllowNetworkConnection { get; }
}
