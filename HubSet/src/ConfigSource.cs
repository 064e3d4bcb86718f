namespace HubSet;

/// <summary>
/// Where the configuration UIContext holds came from.
/// </summary>
public enum ConfigSource
{
    Device,
    File,
    NFC
}
