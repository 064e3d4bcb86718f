/*
 * Wraps one raw trace line, copying its bytes, and renders them for display or parses them as an
 * NMEA sentence.
 */
using System;
using System.Text;

namespace nHubLib.Trace
{
    public class TextTraceRecord : ITraceRecord
    {
        private readonly byte[] _rawData;

        public TextTraceRecord(ReadOnlySpan<byte> rawData)
        {
            _rawData = rawData.ToArray();
        }

        private int RawLength => _rawData.Length;

        /// <summary>
        /// CR and LF become &lt;CR&gt; and &lt;LF&gt;. Other bytes below 32 or above 128 become two
        /// hex digits in angle brackets, so 0x07 gives "&lt;07&gt;", while 127 and 128 are kept as
        /// characters.
        /// </summary>
        private static string MakePrintable(ReadOnlySpan<byte> rawLine)
        {
            var lineBuilder = new StringBuilder(300);
            foreach (var b in rawLine)
            {
                switch (b)
                {
                    case 0x0a:
                        lineBuilder.Append(@"<LF>");
                        break;
                    case 0x0d:
                        lineBuilder.Append(@"<CR>");
                        break;
                    default:
                        if ((b < 32) || b > 128)
                        {
                            lineBuilder.AppendFormat(@"<{0:X2}>", b);
                        }
                        else
                        {
                            lineBuilder.Append((char)b);
                        }
                        break;
                }
            }

            return lineBuilder.ToString();
        }

        public string AsPrintableString => MakePrintable(_rawData);
        public string AsExpandedString => AsPrintableString;

        /// <summary>
        /// Decodes the line as ASCII and tries to parse it. A line that does not parse comes back
        /// as a sentence with start '$' and "???," before the printable text. One whose parse
        /// throws ArgumentException gets start '*' instead.
        /// </summary>
        public INmeaMessage AsMessage
        {
            get
            {
                var raw = Encoding.ASCII.GetString(_rawData);
                try
                {
                    if (NmeaSentence.TryFromReceivedSentence(raw, out var message))
                        return message;

                    return new NmeaSentence('$', "???," + AsPrintableString);
                }
                catch (ArgumentException)
                {
                    return new NmeaSentence('*', "???," + AsPrintableString); // Something non-conforming to the Nmea standard
                }
            }
        }

        /// <summary>
        /// Valid when at least one byte was captured.
        /// </summary>
        public bool IsValid => RawLength > 0;
    }
}
