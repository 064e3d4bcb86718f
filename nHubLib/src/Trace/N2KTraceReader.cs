/*
 * Decodes device trace buffers into NMEA 2000 messages. Each CAN frame goes through a
 * CanToN2KConverter, which may need several frames before it yields a message, and each result is
 * queued for GetRecords. Frames in one buffer get timestamps 300 µs apart, starting at arrival
 * time. GetRecords also adds a note of bytes the device counted but did not deliver.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using Industrial2K;

namespace nHubLib.Trace
{
    public class N2KTraceReader : ITraceReader
    {
        private readonly Queue<DisplayableNmea2000Message> _traceData = new Queue<DisplayableNmea2000Message>();
        /// <summary>
        /// Keeps partial multi-frame state across calls, so frames from successive buffers join up;
        /// Clear does not reset it.
        /// </summary>
        private readonly CanToN2KConverter _converter = new CanToN2KConverter();
        private uint _totalBytesSinceLastTraceFetch;
        private uint _latestContentLength;
        /// <summary>
        /// Running frame counter passed by reference to every CanFrame.
        /// </summary>
        private uint _sequence;

        /// <summary>
        /// Uses the same header as the core reader. The value at offset 8 selects between 16-byte
        /// blocks and 12-byte blocks.
        /// </summary>
        public void AddNewData(byte[] dataFromDevice)
        {
            var nextFrameTimestamp = DateTime.UtcNow;
            var contentLength = BitConverter.ToUInt32(dataFromDevice, 0);
            if (contentLength <= dataFromDevice.Length - 8)
            {
                _latestContentLength = contentLength;
                _totalBytesSinceLastTraceFetch = BitConverter.ToUInt32(dataFromDevice, 4);

                var frameHeaderLength = BinaryPrimitives.ReadUInt32LittleEndian(dataFromDevice.AsSpan(8, 4));
                if (frameHeaderLength <= 8)     // Minimal overhead
                {
                    var totalPostLength = _latestContentLength + 8;
                    for (var pos = 8; pos < totalPostLength && pos + 16 <= dataFromDevice.Length; pos += 16)
                    {
                        var frameBlock = dataFromDevice.AsSpan(pos, 16);
                        var dataLength = BitConverter.ToUInt32(frameBlock[..4]);
                        if (dataLength <= 8)
                        {
                            // Bytes 4–7 of the block are the CAN id, and the data starts at byte
                            // 8, cut to the stated length.
                            AddFrame(new CanFrame(frameBlock.Slice(4, 4), frameBlock.Slice(8, (int)dataLength), ref _sequence, nextFrameTimestamp));
                            // Fake the time tick since we're parsing this in bulk, but Miniplex doesn't give us frames with a timestamp
                            nextFrameTimestamp = nextFrameTimestamp.AddMicroseconds(300);
                        }
                    }
                }
                else
                {
                    // This logic is a good guess of what happens if there are different frame header lengths:
                    for (var pos = 8; pos < _latestContentLength + 8 && pos + 12 <= dataFromDevice.Length; pos += 12)
                    {
                        var frameBuffer = dataFromDevice.AsSpan(pos, 12);
                        AddFrame(new CanFrame(frameBuffer, frameBuffer.Slice(4), ref _sequence, nextFrameTimestamp));
                        nextFrameTimestamp = nextFrameTimestamp.AddMicroseconds(300);
                    }
                }
            }
        }

        private void AddFrame(CanFrame frame)
        {
            // A null result means the converter needs more frames, and nothing is queued.
            var result = _converter.ProcessNextFrame(frame);
            if (result != null)
            {
                _traceData.Enqueue(new DisplayableNmea2000Message(result));
            }
        }

        /// <summary>
        /// Lazy: dequeuing and the counter reset happen only as the caller enumerates to the end.
        /// </summary>
        public IEnumerable<ITraceRecord> GetRecords()
        {
            while (_traceData.TryDequeue(out var messageRecord))
            {
                yield return new N2kTraceRecord(messageRecord);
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
