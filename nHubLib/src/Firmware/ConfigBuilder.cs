namespace nHubLib.Firmware;

/// <summary>
/// One named default configuration that an application offers; the name is what the user picks
/// from.
/// </summary>
public class ConfigBuilder(string name, Func<string, SystemConfiguration> builder)
{
    public string Name { get; } = name;

    public Func<string, SystemConfiguration> Builder { get; } = builder;

    public override string ToString() => Name;
}
