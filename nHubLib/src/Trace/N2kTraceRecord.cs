/*
 * Adapts a decoded NMEA 2000 message to a trace record, in a compact form with padded source, PGN
 * and dash-separated hex data and an expanded form with destination and decoded text.
 */
using System;

namespace nHubLib.Trace
{
    public class N2kTraceRecord : ITraceRecord
    {
        private readonly DisplayableNmea2000Message _msg;

        public N2kTraceRecord(DisplayableNmea2000Message msg)
        {
            _msg = msg;
        }

        public bool IsValid => true;

        public string AsPrintableString => $"{_msg.Source,2}-{_msg.PGN,6} {BitConverter.ToString(_msg.Data.ToArray())}";
        public string AsExpandedString => $"{_msg.Source,2}→{_msg.DestinationName}: {_msg.MessageType} {_msg.ExpandedSentence}";
        public INmeaMessage AsMessage => _msg;
    }
}
