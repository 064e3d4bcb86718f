/*
 * Decodes AIS position and static reports from NMEA !..VDM sentences, and from VDO sentences when
 * enabled, or from packed binary payloads, into AisTarget objects keyed by MMSI.
 * ProcessReceivedSentence assembles multi-part payloads into a list of 6-bit values. On the last
 * part, ProcessMessage reads the message type and hands off to a per-type reader, which pulls
 * fields through GetNextBits from a shared bit cursor. The assembly counters and the payload
 * buffer live in fields, so sentences must arrive in order from a single stream. Targets are
 * updated in place, or, with EnableTargetQueue set, replaced by snapshots that TryDequeue hands
 * out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace nHubLib.Trace
{
    public class AisDecoder
    {
        /// <summary>
        /// Holds one 6-bit value (0–63) per payload character, filled by sentence assembly or
        /// LoadPackedData and read by GetNextBits.
        /// </summary>
        private readonly List<byte> _decodedBytes = new List<byte>();
        /// <summary>
        /// One entry per MMSI, created by the first position-type report; type 5 messages only
        /// update entries already here.
        /// </summary>
        private readonly ConcurrentDictionary<uint, AisTarget> _targets = new ConcurrentDictionary<uint, AisTarget>();
        private readonly ConcurrentQueue<AisTarget> _targetQueue = new ConcurrentQueue<AisTarget>();
        /// <summary>
        /// Bit offset into _decodedBytes, reset to zero at the start of each ProcessMessage.
        /// </summary>
        private int _currentBitPosition;
        /// <summary>
        /// Expected sequence id, part count and next part number of the message being assembled,
        /// all set when part 1 arrives.
        /// </summary>
        private int _expectedSequenceId;
        private int _expectedSentenceCount;
        private int _expectedSentenceNumber;
        /// <summary>
        /// Combined by LatestInfoText: the last type 1–3 report and the last type 5 result.
        /// </summary>
        private string _latestPositionText = "";
        private string _latestStaticText = "";
        private int _messagesDecoded;

        /// <summary>
        /// When true, each report that goes through AddOrCreateTarget queues a snapshot; when
        /// false, TryDequeue throws.
        /// </summary>
        public bool EnableTargetQueue { get; set; }
        public bool ProcessVDO { get; set; }
        public Action<string> Log { get; set; }

        public IEnumerable<AisTarget> GetTargets()
        {
            return _targets.Values;
        }

        public void ClearTargets()
        {
            _targets.Clear();
        }

        public AisDecoderResult ProcessReceivedLine(string line)
        {
            // Parse failures throw ArgumentException, and a short payload makes GetNextBits throw
            // ArgumentOutOfRangeException, which derives from it; both become InvalidMessage here,
            // but fields already written to a target before the throw stay written.
            try
            {
                var sentence = NmeaSentence.FromReceivedSentence(line);

                return ProcessReceivedSentence(sentence);
            }
            catch (ArgumentException)
            {
                return AisDecoderResult.InvalidMessage;
            }
        }

        public AisDecoderResult ProcessReceivedSentence(NmeaSentence sentence)
        {
            // The line is irrelevant unless it starts with '!' and its type ends in VDM, or ends
            // in VDO while ProcessVDO is set.
            if (sentence.StartChar != '!' || !sentence.MessageType.EndsWith("VDM") && (!this.ProcessVDO || !sentence.MessageType.EndsWith("VDO")))
            {
                return AisDecoderResult.IrrelevantLine;
            }

            // Tokens 1–3 are the part count, this part's number and the sequence id used to match
            // parts; token 5 is the armored payload.
            var numSentences = sentence.SafeIntToken(1);
            var sentenceNumber = sentence.SafeIntToken(2);
            var sequenceId = sentence.SafeIntToken(3);
            sentence.SafeToken(4);
            var sixBitAsciiEncodedMessage = sentence.SafeToken(5);
            sentence.SafeIntToken(6);

            // Check for early messages
            if (sentenceNumber == 1)
            {
                // Part 1 always restarts assembly, dropping any half-built message.
                _decodedBytes.Clear();
                _expectedSequenceId = sequenceId;
                _expectedSentenceCount = numSentences;
                _expectedSentenceNumber = sentenceNumber;
            }

            // If this doesn't match what we're expecting, get out
            if (sentenceNumber != _expectedSentenceNumber ||
                sequenceId != _expectedSequenceId ||
                numSentences != _expectedSentenceCount)
            {
                // Example: after a complete one-part message the expected number is 2 and the
                // count 1, so a stray part 2 of 2 fails the count check, and the buffer is
                // cleared.
                _decodedBytes.Clear();
                return AisDecoderResult.InvalidMessage;
            }

            // Convert this portion of the message into binary
            _decodedBytes.AddRange(sixBitAsciiEncodedMessage.Select(AsciiToBinary));
            _expectedSentenceNumber = sentenceNumber + 1;

            // If we have the whole message so far, then process the message
            if (sentenceNumber == _expectedSentenceCount)
            {
                // The buffer is left intact after decoding, so GetDecodedBytes can still read it.
                this.ProcessMessage();
                return AisDecoderResult.ProcessedMessage;
            }
            else
            {
                return AisDecoderResult.IncompleteMessage;
            }
        }

        private void ProcessMessage()
        {
            // Counts every assembled payload, including types that are only logged as unhandled.
            _messagesDecoded++;
            _currentBitPosition = 0;
            // The first six bits are the type. Each handler reads its fields in wire order, so
            // fields it does not keep must still be read to keep later fields aligned.
            var messageType = this.GetNextBits(6);
            switch (messageType)
            {
                case 1:
                case 2:
                case 3:
                    this.ProcessMessageType123(messageType);
                    break;
                case 4:
                    this.ProcessMessageType4();
                    break;
                case 5:
                    this.ProcessMessageType5();
                    break;
                case 18:
                    this.ProcessMessageType18();
                    break;
                case 19:
                    this.ProcessMessageType19();
                    break;
                case 21:
                    this.ProcessMessageType21();
                    break;
                default:
                    Log?.Invoke($"AIS{messageType}: Unhandled message type");
                    break;
            }
        }

        /// <summary>
        /// Adds 40, then 32 more above 128 or 40 more otherwise, and keeps the low six bits: '0'
        /// gives 48+80=128, so 0; 'W' gives 167, so 39; '`' gives 96+72=168, so 40; 'w' gives 191,
        /// so 63.
        /// </summary>
        private byte AsciiToBinary(char chr)
        {
            var code = (uint)chr + 40;
            if (code > 128U)
            {
                code += 32;
            }
            else
            {
                code += 40;
            }

            return (byte)(code & 63U);
        }

        /// <summary>
        /// Reads bits most significant first, taking bit 5 of each value first (mask 32 &gt;&gt;
        /// bitIndex), and advances the cursor. Example: values 1 and 32 read as 12 bits give 000001
        /// 100000 = 96.
        /// </summary>
        private uint GetNextBits(int bitCount)
        {
            var lengthInBits = (_decodedBytes.Count - _currentBitPosition / 6) * 6;
            // The limit counts whole 6-bit values from the cursor's current one onward; asking for
            // more throws ArgumentOutOfRangeException.
            if (bitCount > lengthInBits)
            {
                throw new ArgumentOutOfRangeException("bitCount", $"Not enough bits left (wanted {bitCount}, remaining {lengthInBits}");
            }

            uint result = 0U;

            for (var i = 0; i < bitCount; i++)
            {
                result <<= 1;
                var byteIndex = _currentBitPosition / 6;
                var bitIndex = _currentBitPosition % 6;
                var bit = (byte)(32 >> bitIndex);
                if ((_decodedBytes[byteIndex] & bit) != 0)
                {
                    result |= 1U;
                }

                ++_currentBitPosition;
            }

            return result;
        }

        /// <summary>
        /// Sign-extends a two's-complement field: if its top bit is set, every bit above bitCount
        /// is filled with ones. Example: 4 bits reading 1111 give 0xFFFFFFF0 | 15, which is -1.
        /// </summary>
        private int GetSignedNextBits(int bitCount)
        {
            var mask = uint.MaxValue;
            mask <<= bitCount;
            var signMask = 1U << bitCount - 1;
            var nextBits = GetNextBits(bitCount);
            return (nextBits & signMask) != 0 ? (int)(mask | nextBits) : (int)nextBits;
        }

        /// <summary>
        /// The status, turn, accuracy and heading values are read but not stored on the target. SOG
        /// and COG are stored in tenths, so a raw 123 becomes 12.3.
        /// </summary>
        private void ProcessMessageType123(uint messageType)
        {
            var repeatIndicator = GetNextBits(2);
            var mmsi = GetNextBits(30);
            var target = AddOrCreateTarget(mmsi);
            target.Type = "A";
            target.MessageType = messageType;
            target.RepeatIndicator = repeatIndicator;
            var status = GetNextBits(4);
            var rot = GetNextBits(8);
            target.SOG = GetNextBits(10) / 10.0f;
            var accuracy = GetNextBits(1);
            target.Location = GetLatLong();
            target.COG = GetNextBits(12) / 10.0f;
            var trueHeading = GetNextBits(9);
            target.TimestampSeconds = (int)GetNextBits(6);
            var text = $"AIS{messageType}: {mmsi} {target.Location}";
            Log?.Invoke(text);
            // Only type 1–3 reports feed the position half of LatestInfoText.
            _latestPositionText = text;
        }

        /// <summary>
        /// Every call with the queue enabled enqueues a new snapshot, a copy of the target that
        /// also replaces it in the dictionary, so the packet's fields are decoded into it and later
        /// packets leave it as it was. The dictionary keeps one target per MMSI whose DeltaT is
        /// the time since its previous packet, zero on first sight.
        /// </summary>
        private AisTarget AddOrCreateTarget(uint mmsi)
        {
            var result = _targets.GetOrAdd(mmsi, key => new AisTarget { MMSI = key, Name = key.ToString() });
            if (this.EnableTargetQueue)
            {
                // The copy carries the previous ArrivedAt, so DeltaT below is still measured from
                // the prior packet.
                result = _targets[mmsi] = result.Copy();
                _targetQueue.Enqueue(result);
            }

            var pktArrivedAt = DateTime.UtcNow;
            if (result.ArrivedAt == default(DateTime))
            {
                result.DeltaT = TimeSpan.Zero;
            }
            else
            {
                result.DeltaT = pktArrivedAt - result.ArrivedAt;
            }

            result.ArrivedAt = pktArrivedAt;

            return result;
        }

        /// <summary>
        /// The date and time fields are read only to reach the position. Only Location is set, and
        /// Type, MessageType and RepeatIndicator keep their earlier values.
        /// </summary>
        private void ProcessMessageType4()
        {
            GetNextBits(2);
            var mmsi = GetNextBits(30);
            var target = AddOrCreateTarget(mmsi);
            var year = GetNextBits(14);
            var month = GetNextBits(4);
            var day = GetNextBits(5);
            var hour = GetNextBits(5);
            var minute = GetNextBits(6);
            var second = GetNextBits(6);
            var accuracy = GetNextBits(1);
            target.Location = GetLatLong();
            Log?.Invoke($"AIS4: {mmsi} {target.Location}");
        }

        /// <summary>
        /// Looks the MMSI up directly instead of calling AddOrCreateTarget, so no snapshot is
        /// queued and ArrivedAt and DeltaT stay unchanged. With the queue on, the entry it edits is
        /// also the most recently queued snapshot for that MMSI.
        /// </summary>
        private void ProcessMessageType5()
        {
            GetNextBits(2);
            var mmsi = GetNextBits(30);
            AisTarget target;
            if (!_targets.TryGetValue(mmsi, out target))
            {
                // An unknown MMSI is logged and skipped, and the static half of LatestInfoText
                // records the miss.
                Log?.Invoke($"AIS5: Unrecognised MMSI {mmsi}");
                _latestStaticText = $"AIS5: Unrecognised MMSI {mmsi}";
                return;
            }

            var aisVersion = GetNextBits(2);
            var imo = GetNextBits(30);
            var callsign = GetNextString(7);
            target.Name = TrimName(GetNextString(20));
            target.IMO = imo;
            Log?.Invoke($"AIS5: {mmsi} Name: {target.Name}, IMO: {imo}, Callsign: {callsign}, AISVer {aisVersion}");
            _latestStaticText = $"AIS5: {mmsi} Name: {target.Name}, IMO: {imo}";
        }

        /// <summary>
        /// Class B position report: the 8 bits after the MMSI and the accuracy bit are skipped to
        /// reach SOG, position and COG.
        /// </summary>
        private void ProcessMessageType18()
        {
            var repeatIndicator = GetNextBits(2);
            var mmsi = GetNextBits(30);
            var target = AddOrCreateTarget(mmsi);
            target.Type = "B";
            target.MessageType = 18;
            target.RepeatIndicator = repeatIndicator;
            GetNextBits(8);
            target.SOG = GetNextBits(10) / 10.0f;
            GetNextBits(1);
            target.Location = GetLatLong();
            target.COG = GetNextBits(12) / 10.0f;
            Log?.Invoke($"AIS18: {mmsi} Loc {target.Location}");
        }

        /// <summary>
        /// Same prefix as type 18; heading, second and reserved bits are then skipped to reach the
        /// 20-character name.
        /// </summary>
        private void ProcessMessageType19()
        {
            var repeatIndicator = GetNextBits(2);
            var mmsi = GetNextBits(30);
            var target = AddOrCreateTarget(mmsi);
            target.Type = "Bx";
            target.MessageType = 19;
            target.RepeatIndicator = repeatIndicator;
            GetNextBits(8);
            target.SOG = GetNextBits(10) / 10.0f;
            GetNextBits(1);
            target.Location = GetLatLong();
            target.COG = GetNextBits(12) / 10.0f;
            GetNextBits(9); // Skip over HDG
            GetNextBits(6); // Skip over Second
            GetNextBits(4); // Skip over regional reserved
            target.Name = TrimName(GetNextString(20));
            Log?.Invoke($"AIS19: {mmsi} Loc {target.Location}, Name {target.Name}");
        }

        /// <summary>
        /// Reads 5 type bits, a 20-character name, one bit and then the position; SOG and COG are
        /// left unchanged.
        /// </summary>
        private void ProcessMessageType21()
        {
            var repeatIndicator = GetNextBits(2);
            var mmsi = GetNextBits(30);
            var target = AddOrCreateTarget(mmsi);
            GetNextBits(5); // type of AtoN
            target.Name = TrimName(GetNextString(20)); // Name of AtoN
            GetNextBits(1); // Skip over accuracy
            target.Location = GetLatLong();
            target.Type = "AtoN";
            target.MessageType = 21;
            target.RepeatIndicator = repeatIndicator;
            Log?.Invoke($"AIS21: {mmsi} Loc {target.Location}, Name {target.Name}");
        }

        /// <summary>
        /// Value 0 maps to '@' in GetNextString, so stripping trailing '@' and spaces removes zero
        /// padding: "ABC@@@ " becomes "ABC".
        /// </summary>
        private static string TrimName(string name)
        {
            return name.TrimEnd(new[] { ' ', '@' });
        }

        /// <summary>
        /// Both fields are signed counts of 1/10000 minute, so dividing by 10000 gives minutes and
        /// by 60 gives degrees. Example: a raw longitude of 600000 is 60 minutes, so 1.0 degree.
        /// GpsPosition takes latitude first.
        /// </summary>
        private GpsPosition GetLatLong()
        {
            var rawLongitude = GetSignedNextBits(28);
            var rawLatitude = GetSignedNextBits(27);
            var lon = rawLongitude / 10000.0;
            var lat = rawLatitude / 10000.0 / 60.0;
            return new GpsPosition(lat, lon / 60);
        }

        /// <summary>
        /// Each 6-bit value indexes the 64-character table, so 0 is '@', 1 is 'A' and 32 is a
        /// space.
        /// </summary>
        private string GetNextString(int charCount)
        {
            var lookupTable = "@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_ !\"#$%&'()*+,-./0123456789:;<=>?";
            var result = new StringBuilder(charCount * 2);
            for (var i = 0; i < charCount; ++i)
            {
                result.Append(lookupTable[(int)GetNextBits(6)]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Hands out snapshots in the order they were queued; throws InvalidOperationException
        /// whenever EnableTargetQueue is false, even if snapshots were queued before it was turned
        /// off.
        /// </summary>
        public bool TryDequeue([NotNullWhen(true)] out AisTarget target)
        {
            if (!this.EnableTargetQueue)
            {
                throw new InvalidOperationException("Target queue is not enabled");
            }

            return _targetQueue.TryDequeue(out target);
        }

        /// <summary>
        /// Returns a copy of the latest payload's 6-bit values, which may be a partly assembled
        /// message, or empty after a rejected part.
        /// </summary>
        public byte[] GetDecodedBytes()
        {
            return _decodedBytes.ToArray();
        }

        public int MessagesDecoded => _messagesDecoded;

        public string LatestInfoText => $"{_latestPositionText}{Environment.NewLine}{_latestStaticText}";

        /// <summary>
        /// Decodes a payload given as raw bytes rather than armored text; it replaces the assembly
        /// buffer, so a half-assembled sentence payload is lost.
        /// </summary>
        public void ProcessPackedBinary(ReadOnlySpan<byte> message)
        {
            LoadPackedData(message);
            this.ProcessMessage();
        }

        /// <summary>
        /// Takes input bits from bit 0 of each byte upward and fills each 6-bit value from its top
        /// bit; bits that do not make a whole value are dropped. Example: 2 bytes are 16 bits, so 2
        /// values, and the last 4 bits are ignored.
        /// </summary>
        private void LoadPackedData(ReadOnlySpan<byte> message)
        {
            var numBits = message.Length * 8;
            _decodedBytes.Clear();
            // Zeroed values are added first so the loop can OR bits into them in place.
            _decodedBytes.AddRange(new byte[numBits / 6]);
            for (var i = 0; i < numBits / 6 * 6; ++i)
            {
                var inputByte = message[i / 8];
                var inputBit = i % 8;
                var outputBit = i % 6;
                if ((inputByte & (1 << inputBit)) != 0)
                {
                    _decodedBytes[i / 6] |= (byte)(32 >> outputBit);
                }
            }
        }
    }
}
