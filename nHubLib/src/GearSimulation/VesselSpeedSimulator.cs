using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Speed log simulator, a VBW and a VHW sentence every second, moving straight ahead
/// </summary>
[Description("Vessel Speed Simulator (VBW and VHW)")]
public class VesselSpeedSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public VesselSpeedSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
	}

	[EditableParameter("Speed through water", "knots")]
	public double Speed { get; set; } = 5.0;

	protected override IEnumerable<byte> GetData()
	{
		List<byte> bytes = [];
		// Longitudinal and transverse speeds through the water and over the ground, no current.
		bytes.AddRange(NmeaSentence.MakeTxPacket($"VDVBW,{Speed:f1},{0.0:f1},A,{Speed:f1},{0.0:f1},A"));
		// Heading fields left empty; speed in knots and km/h.
		bytes.AddRange(NmeaSentence.MakeTxPacket($"VWVHW,,T,,M,{Speed:f1},N,{Speed * 1.852:f1},K"));
		return bytes;
	}

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());
}
