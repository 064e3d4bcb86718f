/*
 * Groups messages by Key into one NmeaMessageRecord each, created on first sight.
 * UpdateLoadCalculations closes the current counting interval of every record, so calling it at a
 * steady rate gives comparable load figures.
 */
using System;
using System.Collections.Generic;

namespace nHubLib.Trace
{
    public class NmeaCollection
    {
        private readonly Dictionary<string, NmeaMessageRecord> _sentences = new Dictionary<string, NmeaMessageRecord>();
        public int Count => _sentences.Count;


        public IEnumerable<NmeaMessageRecord> SentenceRecords => _sentences.Values;

        /// <summary>
        /// Messages sharing a key update the same record, so Count is the number of distinct keys.
        /// </summary>
        public void Add(INmeaMessage message)
        {
            if (!_sentences.TryGetValue(message.Key, out var nmeaMessageRecord))
            {
                nmeaMessageRecord = new NmeaMessageRecord();
                _sentences[message.Key] = nmeaMessageRecord;
            }

            nmeaMessageRecord.AddSentence(message);
        }

        public void UpdateLoadCalculations(DateTime now, int baudRate)
        {
            foreach (var sentenceRecord in _sentences.Values)
            {
                sentenceRecord.UpdateCounters(now, baudRate);
            }
        }

        public void Clear()
        {
            _sentences.Clear();
        }
    }
}
