using nHubLib;

namespace HubSet;

/// <summary>
/// The trace window's filter text: terms separated by commas or spaces. A message passes when the
/// text holds no term, or when its message type contains one of the terms (case is ignored), so
/// "RMC" passes GPRMC and GNRMC and "129025" passes that PGN.
/// </summary>
public class MessageFilter
{
    private readonly string[] _terms;

    public MessageFilter(string? filterText)
    {
        _terms = (filterText ?? "").Split([',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public bool MessagePassesFilter(INmeaMessage? message)
    {
        if (_terms.Length == 0)
            return true;
        return message is not null && _terms.Any(term => message.MessageType.Contains(term, StringComparison.OrdinalIgnoreCase));
    }
}
