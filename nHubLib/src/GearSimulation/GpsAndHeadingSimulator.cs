using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// GPS and gyro simulator, an RMC sentence at a fixed location and an HDT sentence every second
/// </summary>
[Description("GPS RMC and HDT Heading Simulator, fixed location (Portsmouth Docks)")]
public class GpsAndHeadingSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public GpsAndHeadingSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
		//Location PortsmouthDocks
		_position = new GpsPosition(50.80583, -1.10770);
	}

	[EditableParameter("True heading", "degrees")]
	public double Heading { get; set; } = 135.0;

	protected override IEnumerable<byte> GetData()
	{
		DateTime dt = DateTime.UtcNow;
		List<byte> bytes = [];
		// Moored: no speed, and the course given is the heading.
		bytes.AddRange(NmeaSentence.MakeTxPacket($"GPRMC,{dt:HHmmss},A,{_position.NmeaLatLong},{0.0:f1},{Heading:f1},{dt:ddMMyy}"));
		bytes.AddRange(NmeaSentence.MakeTxPacket($"HEHDT,{Heading:f1},T"));
		return bytes;
	}

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	readonly GpsPosition _position;
}
