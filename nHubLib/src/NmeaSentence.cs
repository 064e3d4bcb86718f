/*
 * Parses, validates and builds NMEA 0183 text sentences. TryFromReceivedSentence checks the
 * trailing two-digit XOR checksum against the text between the start character and the '*', and
 * keeps only that inner text. The text is split on commas, and each field is also parsed to a
 * double up front. MakeTxString goes the other way, wrapping inner text with a start character,
 * checksum and CR LF. The Safe token accessors return empty or zero for missing fields, so
 * decoders need not check bounds.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace nHubLib
{
    public class NmeaSentence : INmeaMessage
    {
        private readonly string _nakedSentence;
        private readonly string[] _tokens;
        private readonly double[] _doubleTokens;
        private readonly char _startOfSentence;

        public NmeaSentence(char startOfSentence, string nakedSentence)
        {
            _startOfSentence = startOfSentence;
            _nakedSentence = nakedSentence;
            _tokens = nakedSentence.Split(',');
            // Parsing every token once here lets SafeDoubleToken and SafeIntToken be plain array
            // reads.
            _doubleTokens = _tokens.Select(DoubleSafeParse).ToArray();
        }

        /// <summary>
        /// The first two characters of the sentence type, so "GPGGA" gives "GP"; a type shorter
        /// than two characters gives "??".
        /// </summary>
        public string SourceName => MessageType.Length < 2 ? "??" : MessageType.Substring(0, 2);

        public string DestinationName => "";

        public string MessageType => _tokens.Length == 0 ? "??" : _tokens[0];

        public string Key
        {
            get
            {
                // A GSV set is sent as several sentences, so tokens 1 and 2 (set size and sentence
                // number) are added to keep each part under its own key, for example "GPGSV,3,2".
                if (MessageType.EndsWith("GSV") && _tokens.Length >= 3)
                {
                    return $"{MessageType},{_tokens[1]},{_tokens[2]}";
                }
                return MessageType;
            }
        }

        public string NakedSentence => _nakedSentence;

        /// <summary>
        /// The expanded sentence shows information in decoded form.
        /// For NMEA 0183 this is just the full sentence.
        /// </summary>
        public string ExpandedSentence => _nakedSentence;

        public char StartChar => _startOfSentence;

        public static NmeaSentence FromReceivedSentence(string receivedSentence)
        {
            if (!TryFromReceivedSentence(receivedSentence, out var nmeaSentence))
            {
                throw new ArgumentException($"Bad sentence : {receivedSentence}", nameof(receivedSentence));
            }
            return nmeaSentence;
        }

        public static bool TryFromReceivedSentence(string receivedSentence, [NotNullWhen(true)] out NmeaSentence? result)
        {
            // Trim removes surrounding whitespace, including a trailing CR LF, so the checksum
            // digits become the last two characters.
            receivedSentence = receivedSentence.Trim();
            if (!IsValidSentence(receivedSentence))
            {
                result = null;
                return false;
            }
            var startOfSentence = receivedSentence[0];

            result = new NmeaSentence(startOfSentence, GetNakedSentence(receivedSentence));
            return true;
        }

        private static bool IsValidSentence(string sentence)
        {
            // Anything shorter than a start character, one body character and "*HH" is rejected.
            if (sentence.Length < 5)
            {
                return false;
            }

            // The last two characters must parse as hex. A parse failure, or a mismatch with the
            // recomputed checksum, rejects the sentence.
            if (byte.TryParse(sentence.AsSpan(sentence.Length - 2), NumberStyles.HexNumber, null, out byte expectedChecksum))
            {
                var actualChecksum = CalculateChecksum(GetNakedSentence(sentence));
                return expectedChecksum == actualChecksum;
            }
            return false;
        }

        public static string GetNakedSentence(string sentence)
        {
            var trimmedSentence = sentence.Trim();
            // Drops the first character and the last three, so "$GPGLL,1*4F" gives "GPGLL,1". The
            // input must be at least four characters long, or Substring throws.
            return trimmedSentence.Substring(1, trimmedSentence.Length - 4);
        }

        private static byte CalculateChecksum(string nakedSentence)
        {
            byte checksum = 0;
            // XOR of the low byte of each character, so "AB" gives 0x41 ^ 0x42 = 0x03.
            foreach (char c in nakedSentence)
            {
                checksum ^= (byte)c;
            }
            return checksum;
        }

        public static string FormatLatitude(double latitude)
        {
            // The cast truncates to whole degrees and the remainder becomes minutes, giving
            // ddmm.mmm, so 51.5 formats as "5130.000".
            var latDegrees = (int)latitude;
            var latMinutes = 60 * (latitude - latDegrees);
            return string.Format("{0:d2}{1:00.000}", latDegrees, latMinutes);
        }

        public static string FormatLongitude(double longitude)
        {
            // Works like the latitude format with three degree digits, so 4.25 formats as
            // "00415.000".
            var longDegrees = (int)longitude;
            var longMinutes = 60 * (longitude - longDegrees);
            return string.Format("{0:d3}{1:00.000}", longDegrees, longMinutes);
        }

        public static byte[] MakeTxPacket(string nakedSentence)
        {
            // Both packet forms always use '$' and ASCII encoding, and that encoding turns any
            // non-ASCII character into '?'.
            return Encoding.ASCII.GetBytes(MakeTxString('$', nakedSentence));
        }

        public static byte[] MakeTxPacket(string format, params object[] args)
        {
            return Encoding.ASCII.GetBytes(MakeTxString('$', string.Format(format, args)));
        }

        public static string MakeTxString(char startOfSentence, string nakedSentence)
        {
            var checkSum = CalculateChecksum(nakedSentence);
            // Builds the start character, text, '*', two uppercase hex digits and CR LF, so text
            // "AB" gives "$AB*03\r\n".
            return $"{startOfSentence}{nakedSentence}*{checkSum:X2}\r\n";
        }

        public string ToTxString() => MakeTxString(_startOfSentence, _nakedSentence);

        public string Token(int index) => _tokens[index];

        public int TokenCount => _tokens.Length;

        public int ByteLengthOnWire => NakedSentence.Length + 6; // +1 for start char, a '*' +2 for checksum, +\r\n

        private double DoubleSafeParse(string token)
        {
            // Tokens that are not numbers, including empty ones, read as 0. NMEA decimals always
            // use a dot, so parsing uses the invariant culture.
            return double.TryParse(token, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result) ? result : 0.0;
        }

        public double SafeDoubleToken(int index)
        {
            // Indexes past the end read as 0 rather than throwing.
            return index < _doubleTokens.Length ? _doubleTokens[index] : 0.0;
        }

        public int SafeIntToken(int index)
        {
            // Truncates toward zero, so a field of "12.7" gives 12 and a blank field gives 0.
            return (int)SafeDoubleToken(index);
        }

        public string SafeToken(int index)
        {
            return index < _tokens.Length ? _tokens[index] : string.Empty;
        }

        public override string ToString() => ToTxString();
    }
}
