using System.ComponentModel;

namespace nHubLib.GearSimulation;
/// <summary>
/// Example GPS simulator, generates an RMC sentence at a fixed location every second
/// </summary>
[Description("GPS RMC Simulator, fixed location (Portsmouth Docks)")]
public class SimpleGpsSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public SimpleGpsSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
		//Location PortsmouthDocks
		_position = new GpsPosition(50.80583, -1.10770);
	}

	protected override IEnumerable<byte> GetData()
	{
		// One timestamp is read so the time and date fields come from the same instant.
		DateTime dt = DateTime.UtcNow;
		// create GPRMC sentence
		return NmeaSentence.MakeTxPacket($"GPRMC,{dt:HHmmss},A,{_position.NmeaLatLong},{3.5:f1},{135.0:f1},{dt:ddMMyy}");
	}

	/// <summary>
	/// Reads the Description attribute of the runtime type, so subclasses report their own
	/// description.
	/// </summary>
	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	readonly GpsPosition _position;
}
