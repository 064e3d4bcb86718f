namespace nHubLib.Firmware;

/// <summary>
/// The library used when no firmware library is found: no entries, and the plain HubSet
/// capabilities.
/// </summary>
public class EmptyFirmwareLibrary : IFirmwareLibrary
{
    public IEnumerable<FirmwareEntry> Entries => [];

    public FirmwareEntry Bootloader() => new NullFirmwareEntry();

    public FirmwareEntry DisplayFirmware() => new NullFirmwareEntry();

    public IEditorCapabilities GetCapabilities() => new HubSetCapabilities();
}
