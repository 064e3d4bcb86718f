using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Example dynamic radar simulator, generates one rotating target every second
/// </summary>
[Description("Moving Radar (Rotating Target)")]
internal class MovingRadarSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public MovingRadarSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
	}
	protected override IEnumerable<byte> GetData()
	{
		List<byte> bytes = [];
		bytes.AddRange(NmeaSentence.MakeTxPacket($"RATTM,1,5,{_angle:F1},T,5.6,90,T,0,0,N"));
		// Steps 5 degrees per tick, so at the 1 second default a full turn takes 72 seconds; the
		// modulo keeps the bearing within 0 to 355.
		_angle += 5;
		_angle %= 360;
		return bytes;
	}
	public override string DescriptionString => "Moving Radar Simulator";
	private int _angle;
}
