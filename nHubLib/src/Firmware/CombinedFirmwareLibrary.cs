namespace nHubLib.Firmware;

/// <summary>
/// Several firmware libraries seen as one: the entries of all of them, in library order. The
/// bootloader and display firmware come from the first library that has them (a library may return null for one it lacks).
/// The capabilities are HubSet's own, whichever library comes first.
/// </summary>
public class CombinedFirmwareLibrary(IEnumerable<IFirmwareLibrary> libraries) : IFirmwareLibrary
{
    public IReadOnlyList<IFirmwareLibrary> Libraries { get; } = libraries.ToList();

    public IEnumerable<FirmwareEntry> Entries => Libraries.SelectMany(lib => lib.Entries);

    public FirmwareEntry Bootloader() =>
        Libraries.Select(lib => lib.Bootloader()).FirstOrDefault(fw => fw is { IsValid: true }) ?? new NullFirmwareEntry();

    public FirmwareEntry DisplayFirmware() =>
        Libraries.Select(lib => lib.DisplayFirmware()).FirstOrDefault(fw => fw is { IsValid: true }) ?? new NullFirmwareEntry();

    public IEditorCapabilities GetCapabilities() => new HubSetCapabilities();
}
