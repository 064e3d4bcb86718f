/*
 * Read-only view of one NMEA message: its wire length, a key, source and destination names, type
 * and sentence text.
 */
namespace nHubLib
{
    public interface INmeaMessage
    {
        int ByteLengthOnWire { get; }

        string Key { get; }

        string SourceName { get; }
        string DestinationName { get; }
        string MessageType { get; }
        string NakedSentence { get; }
        string ExpandedSentence { get; }
    }
}
