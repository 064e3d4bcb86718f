/*
 * Holds one AIS station's latest decoded state as set by AisDecoder; Copy makes a shallow
 * MemberwiseClone, which the decoder uses for queued snapshots.
 */
using System;

namespace nHubLib.Trace
{
    public class AisTarget
    {
        public uint MessageType { get; set; }
        public string Name { get; set; }
        public uint MMSI { get; set; }
        public uint IMO { get; set; }
        public DateTime ArrivedAt { get; set; }
        public TimeSpan DeltaT { get; set; }
        public GpsPosition Location { get; set; }
        public double SOG { get; set; }
        public double COG { get; set; }
        public double Distance { get; set; }
        public int TimestampSeconds { get; set; }

        /// <summary>
        /// A zero DeltaT, the value given on first sighting, shows as "---"; the hh:mm:ss format
        /// leaves out whole days.
        /// </summary>
        public string FormattedDeltaT => DeltaT == TimeSpan.Zero ? "---" : DeltaT.ToString(@"hh\:mm\:ss");

        public string FormattedDistance => $"{Distance:f1} m";

        public string Type { get; set; }
        public uint RepeatIndicator { get; set; }
        /// <summary>
        /// Maps the 2-bit repeat field; values outside 0–3 fall to the default text.
        /// </summary>
        public string RepeatText => RepeatIndicator switch
        {
            0 => "Initial",
            1 => "First retransmission",
            2 => "Second retransmission",
            3 => "Final retransmission",
            _ => "Unknown repeat indicator",
        };

        public AisTarget Copy() => (AisTarget)MemberwiseClone();

        public override string ToString()
        {
            return $"MMSI: {MMSI}, Location: {Location}, SOG: {SOG}, COG: {COG}, DeltaT: {FormattedDeltaT}, Distance: {FormattedDistance}";
        }
    }
}
