/*
 * Turns device trace buffers into one text record per CAN frame, naming the sender and PGN, and
 * keeps a table of the last sender seen for each PGN. AddNewData parses a buffer and queues the
 * records. GetRecords drains them and then reports any shortfall between the bytes the device
 * counted and the bytes it delivered.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace nHubLib.Trace
{
    public class N2KCoreTraceReader : ITraceReader
    {
        private readonly Queue<ITraceRecord> _traceData = new Queue<ITraceRecord>();
        private readonly Dictionary<uint, byte> _pgnSenders = new Dictionary<uint, byte>();
        private uint _totalBytesSinceLastTraceFetch;
        private uint _latestContentLength;

        public IReadOnlyDictionary<uint, byte> PgnSenderTable => _pgnSenders;
        /// <summary>
        /// Bytes 0–3 are the content length and 4–7 the device's byte count since the last fetch.
        /// Then come 16-byte blocks from offset 8, each a 4-byte data length, a 4-byte CAN id and
        /// up to 8 data bytes. A content length larger than what follows the header drops the
        /// buffer.
        /// </summary>
        public void AddNewData(byte[] dataFromDevice)
        {
            var timestamp = DateTime.UtcNow;
            var contentLength = BitConverter.ToUInt32(dataFromDevice, 0);
            if (contentLength <= dataFromDevice.Length - 8)
            {
                _latestContentLength = contentLength;
                _totalBytesSinceLastTraceFetch = BitConverter.ToUInt32(dataFromDevice, 4);

                var frameHeaderLength = BinaryPrimitives.ReadUInt32LittleEndian(dataFromDevice.AsSpan(8, 4));
                if (frameHeaderLength <= 8)     // Minimal overhead
                {
                    var totalPostLengthBytes = _latestContentLength + 8;
                    // Example: a content length of 32 gives blocks at offsets 8 and 24; the second
                    // bound stops at any block that would run past the array.
                    for (var pos = 8; pos < totalPostLengthBytes && pos + 16 <= dataFromDevice.Length; pos += 16)
                    {
                        var frameBlock = dataFromDevice.AsSpan(pos, 16);
                        var dataLength = BitConverter.ToUInt32(frameBlock[..4]);
                        if (dataLength <= 8)
                        {
                            var originalCanIdArr = frameBlock[4..8];
                            var data = frameBlock.Slice(8, (int)dataLength);

                            var originalCanId = BinaryPrimitives.ReadUInt32LittleEndian(originalCanIdArr);

                            // Example: CAN id 0x09F80103 gives PGN 0x1F801 and sender 0x03.
                            var pgn = (originalCanId & 0x1FFFF00) >> 8;
                            var sender = (byte)(originalCanId & 0x000FF);
                            // A later frame overwrites the earlier sender for the same PGN.
                            _pgnSenders[pgn] = sender;
                            var textTraceRecord = new TextTraceRecord(Encoding.ASCII.GetBytes(@$"[{sender:x2}] PGN {pgn:x8}"));
                            _traceData.Enqueue(textTraceRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs lazily: records leave the queue only as the caller enumerates, and the counters
        /// reset only once enumeration reaches the end.
        /// </summary>
        public IEnumerable<ITraceRecord> GetRecords()
        {
            while (_traceData.TryDequeue(out var newRecord))
            {
                yield return newRecord;
            }

            var missingBytes = _totalBytesSinceLastTraceFetch - _latestContentLength;
            if (missingBytes > 0)
            {
                yield return new TextTraceRecord(Encoding.ASCII.GetBytes(@$"[{missingBytes} bytes of data are missing]"));
            }
            // Each fetch's shortfall is reported once; a later call without a new fetch reports none.
            _latestContentLength = _totalBytesSinceLastTraceFetch = 0;
        }

        public void Clear()
        {
            _traceData.Clear();
        }
    }
}
