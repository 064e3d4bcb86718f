using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// Thales gyro simulator, one HDT true heading sentence every second
/// </summary>
[Description("Thales HDT Heading Simulator")]
public class ThalesHdtSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public ThalesHdtSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
	}

	[EditableParameter("True heading", "degrees")]
	public double Heading { get; set; } = 90.0;

	protected override IEnumerable<byte> GetData() => NmeaSentence.MakeTxPacket($"HEHDT,{Heading:f1},T");

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());
}
