/*
 * Collects the text payload of device trace buffers and splits it into line records. AddNewData
 * appends each buffer's content after an 8-byte header. GetRecords cuts complete lines out of the
 * buffer and keeps an unfinished tail for the next call, putting a missing-bytes note first when
 * the device counted more than is buffered.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace nHubLib.Trace
{
    public class TextTraceReader : ITraceReader
    {
        private readonly List<byte> _traceData = new List<byte>();
        private uint _totalBytesSinceLastTraceFetch;

        /// <summary>
        /// Bytes 0–3 are the content length and 4–7 the device's count since the last fetch; a
        /// length larger than the buffer allows drops the buffer. Each accepted buffer overwrites
        /// the count rather than adding to it.
        /// </summary>
        public void AddNewData(byte[] dataFromDevice)
        {
            var contentLength = BitConverter.ToUInt32(dataFromDevice, 0);
            if (contentLength <= dataFromDevice.Length - 8)
            {
                _totalBytesSinceLastTraceFetch = BitConverter.ToUInt32(dataFromDevice, 4);
                var bytes = new byte[contentLength];
                Array.Copy(dataFromDevice, 8, bytes, 0, bytes.Length);
                _traceData.AddRange(bytes);
            }
        }

        /// <summary>
        /// A line ends at LF (so CR LF stays in one record), at a CR followed by something other
        /// than LF, or when an ordinary byte brings it to 120 bytes. A CR that is the last buffered
        /// byte waits for more data. Example: "AB\r\nCD" yields "AB\r\n" and keeps "CD".
        /// </summary>
        public IEnumerable<ITraceRecord> GetRecords()
        {
            var result = new List<ITraceRecord>();
            var currentLine = new List<byte>();
            var totalProcessedCount = 0;
            for (var i = 0; i < _traceData.Count; ++i)
            {
                var thisByte = _traceData[i];
                var isLastByte = i >= _traceData.Count - 1;
                var nextByte = isLastByte ? 0 : _traceData[i + 1];
                currentLine.Add(thisByte);

                ITraceRecord newRecord = null;
                switch (thisByte)
                {
                    case 0x0a:
                        newRecord = new TextTraceRecord(currentLine.ToArray());
                        break;
                    case 0x0d:
                        if (nextByte != 0x0a && !isLastByte)
                        {
                            newRecord = new TextTraceRecord(currentLine.ToArray());
                        }

                        break;
                    default:
                        if (currentLine.Count >= 120)
                        {
                            newRecord = new TextTraceRecord(currentLine.ToArray());
                        }

                        break;
                }

                if (newRecord != null)
                {
                    totalProcessedCount += currentLine.Count;
                    currentLine.Clear();
                    result.Add(newRecord);
                }
            }

            var missingBytes = _totalBytesSinceLastTraceFetch - _traceData.Count;
            if (missingBytes > 0)
            {
                result.Insert(0, new TextTraceRecord(Encoding.ASCII.GetBytes(@$"[{missingBytes} bytes of data are missing]")));
            }
            // Each fetch's shortfall is reported once; a later call without a new fetch reports none.
            _totalBytesSinceLastTraceFetch = 0;

            // Only bytes that went into records are removed; the partial last line stays buffered
            // for the next call.
            _traceData.RemoveRange(0, totalProcessedCount);
            return result;
        }

        public void Clear()
        {
            _traceData.Clear();
        }
    }
}
