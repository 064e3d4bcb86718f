using System.ComponentModel;

namespace nHubLib.GearSimulation;

/// <summary>
/// GPS simulator moving from Portsmouth Docks on a constant course and speed, one RMC sentence
/// every second
/// </summary>
[Description("GPS RMC Simulator, constant course and speed")]
public class ConstantCourseGpsSimulator : DynamicPeriodicSource
{
	/// <summary>
	/// Default constructor, 1 second interval
	/// </summary>
	public ConstantCourseGpsSimulator()
		: base(TimeSpan.FromSeconds(1))
	{
		//Location PortsmouthDocks
		_position = new GpsPosition(50.80583, -1.10770);
	}

	[EditableParameter("Course over ground", "degrees")]
	public double Course { get; set; } = 135.0;

	[EditableParameter("Speed over ground", "knots")]
	public double Speed { get; set; } = 3.5;

	protected override IEnumerable<byte> GetData()
	{
		DateTime dt = DateTime.UtcNow;
		var packet = NmeaSentence.MakeTxPacket($"GPRMC,{dt:HHmmss},A,{_position.NmeaLatLong},{Speed:f1},{Course:f1},{dt:ddMMyy}");

		// Dead reckoning over one Interval: a nautical mile is a minute of latitude, and a minute
		// of longitude shrinks with the cosine of the latitude.
		var degreesRun = Speed * Interval.TotalHours / 60.0;
		var course = Course * Math.PI / 180.0;
		_position = new GpsPosition(
			_position.Latitude + degreesRun * Math.Cos(course),
			_position.Longitude + degreesRun * Math.Sin(course) / Math.Cos(_position.Latitude * Math.PI / 180.0));
		return packet;
	}

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	GpsPosition _position;
}
