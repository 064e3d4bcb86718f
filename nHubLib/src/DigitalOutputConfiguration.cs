using System.ComponentModel;
using nHubLib.Configuration;
using ProtoBuf;

namespace nHubLib;

/// <summary>
/// Constructor values stand for any field a stored message omits, because protobuf-net only assigns
/// the fields present in the data.
/// </summary>
[ProtoContract]
public class DigitalOutputConfiguration
{
    public DigitalOutputConfiguration()
    {
        ActivityTimeoutMilliseconds = 3000;
        SourceMask = 0;
    }

    [ProtoMember(2)]
    public string? ExcludeFilter { get; set; }
    [ProtoMember(3)]
    public string? IncludeFilter { get; set; }

    /// <summary>
    /// Mask of the ports that can contribute to the output state
    /// </summary>
    [ProtoMember(4)]
    [DefaultValue(0)]
    public uint SourceMask { get; set; }

    /// <summary>
    /// Label of the output colors
    /// </summary>
    [ProtoMember(5)]
    public string? Label { get; set; }

    /// <summary>
    /// Inactivity timeout in milliseconds
    /// At expiry, a new reconciled message is sent
    /// </summary>
    [ProtoMember(7, IsRequired = true)]
    public int ActivityTimeoutMilliseconds { get; set; }
}
