using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Example fixed radar simulator, generates a cursor and four targets every second
/// </summary>
[Description("Fixed Radar (Target and Cursor Simulator)")]
internal class RadarSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public RadarSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
	}

	protected override IEnumerable<byte> GetData()
	{
		List<byte> bytes = [];
		// Cursor values are fixed each tick, so the cursor never moves.
		var rangeCursor = 3.6;
		var bearingCursor = 135.0;

		bytes.AddRange(
			NmeaSentence.MakeTxPacket(
				$"RARSD,,,,,,,,{rangeCursor:f1},{bearingCursor:f1},0.125,N,N"));

		// Four targets numbered 00 to 03, spaced 1.7 apart from 2.0 (2.0, 3.7, 5.4, 7.1) at
		// bearings 0, 90, 180 and 270.
		for (int i = 0; i < 4; ++i)
		{
			var range = 2.0 + (i * 1.7);
			var bearing = 90 * i;
			bytes.AddRange(
				NmeaSentence.MakeTxPacket(
					$"RATTM,{i:D2},{range:F1},{bearing:F1},T,5.6,90,T,0,0,N"));
		}
		return bytes;
	}

	public override string DescriptionString => "Fixed Radar Simulator";
}
