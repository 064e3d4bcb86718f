/*
 * Tracks traffic for one message key. AddSentence records each arrival, its wire length and the
 * gap since the previous arrival. UpdateCounters closes an interval and turns the bytes counted
 * since its last call into LoadPercentage for the given baud rate.
 */
using System;

namespace nHubLib.Trace
{
    public class NmeaMessageRecord
    {
        /// <summary>
        /// Both timestamps start at creation, so the first interval and the first message gap are
        /// measured from when the record was made.
        /// </summary>
        private DateTime _lastUpdateAt = DateTime.UtcNow;
        private DateTime _lastMessageArrival = DateTime.UtcNow;
        private int _bytesInLastInterval;
        private int _bytesInCurrentInterval;
        private TimeSpan _messageInterval;

        public int TotalSentences { get; set; }
        public double LoadPercentage { get; set; }
        public INmeaMessage LatestMessage { get; private set; }
        public string MessageInterval => $"{_messageInterval.TotalMilliseconds:f0} ms";

        /// <summary>
        /// Example: 96 bytes over 1 s at 4800 baud give 1000 × 96 / 4800 = 20; a zero or negative
        /// interval gives 0.
        /// </summary>
        private double CalculateTrafficPercentage(int baudRate, TimeSpan updateInterval)
        {
            return updateInterval.TotalSeconds <= 0
                ? 0
                : 1000 * _bytesInLastInterval / (baudRate * updateInterval.TotalSeconds);
        }

        public void AddSentence(INmeaMessage nmeaSentence)
        {
            this.LatestMessage = nmeaSentence;
            _bytesInCurrentInterval += nmeaSentence.ByteLengthOnWire;
            var thisArrival = DateTime.UtcNow;
            _messageInterval = thisArrival - _lastMessageArrival;
            _lastMessageArrival = thisArrival;
            this.TotalSentences++;
        }

        /// <summary>
        /// Uses the caller's now, while AddSentence stamps arrivals with the current UTC time.
        /// </summary>
        public void UpdateCounters(DateTime now, int baudRate)
        {
            var timeSinceLastInterval = now - _lastUpdateAt;
            _lastUpdateAt = now;
            _bytesInLastInterval = _bytesInCurrentInterval;
            _bytesInCurrentInterval = 0;
            this.LoadPercentage = CalculateTrafficPercentage(baudRate, timeSinceLastInterval);
        }
    }
}
