using nHubLib.Utilities;

namespace nHubLib.Firmware;

/// <summary>
/// Fixed capability set for the HubSet editor: every feature is enabled and firmware updates are
/// unrestricted.
/// </summary>
public class HubSetCapabilities : IEditorCapabilities
{
    public string ProductName => "HubSet";
    public string Copyright => "Copyright © Sample Systems 2025";
    public bool AllowWebUpdate => true;
    public bool AllowNmeaPortConfiguration => true;
    public bool ShowSelfTestPage => true;
    public bool AllowDocumentationSave => true;
    public bool AllowBootloaderUpdate => true;
    public bool AllowNDisplayUpdate => true;
    public bool RestrictedFirmwareUpdates => false;
    public bool AllowNetworkConnection => true;
}
