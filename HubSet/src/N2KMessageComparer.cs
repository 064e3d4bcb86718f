using System.ComponentModel;
using nHubLib;

namespace HubSet;

/// <summary>
/// Orders the trace window's message table by the clicked column: "Source", "Destination", "Type"
/// or "Message". Values that are both whole numbers (NMEA 2000 addresses) compare as numbers.
/// Any other header leaves the order as it is.
/// </summary>
public class N2KMessageComparer(string sortBy, ListSortDirection direction) : IComparer<INmeaMessage>
{
    public int Compare(INmeaMessage? x, INmeaMessage? y)
    {
        var result = CompareValues(SortKey(x), SortKey(y));
        return direction == ListSortDirection.Ascending ? result : -result;
    }

    private string? SortKey(INmeaMessage? message) => sortBy switch
    {
        "Source" => message?.SourceName,
        "Destination" => message?.DestinationName,
        "Type" => message?.MessageType,
        "Message" => message?.ExpandedSentence,
        _ => null
    };

    private static int CompareValues(string? x, string? y)
    {
        if (long.TryParse(x, out var xNumber) && long.TryParse(y, out var yNumber))
            return xNumber.CompareTo(yNumber);
        return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
