using System.Text;

namespace nHubLib.GearSimulation;

/// <summary>
/// Sends the same text every period; an empty text sends nothing.
/// </summary>
public class FixedPeriodicSource : DynamicPeriodicSource
{
	public FixedPeriodicSource(string text, TimeSpan interval) : base(interval)
	{
		_data = Encoding.ASCII.GetBytes(text);
	}

	protected override IEnumerable<byte> GetData() => _data;

	public override string DescriptionString => SimulatorLibraryEntry.GetDescription(GetType());

	private readonly byte[] _data;
}
