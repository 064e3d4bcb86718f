using System.Reflection;
using System.Text.Json.Serialization;

namespace nHubLib.GearSimulation;

/// <summary>
/// The simulators offered for a port: every type IPortSource registers for JSON that has a
/// parameterless constructor, in the order listed there, with NullSimulator moved first as the
/// "nothing chosen" entry.
/// </summary>
public class SimulatorLibrary
{
	public IEnumerable<SimulatorLibraryEntry> Simulators { get; } = typeof(IPortSource)
		.GetCustomAttributes<JsonDerivedTypeAttribute>()
		.Select(attribute => attribute.DerivedType)
		.Where(type => type.GetConstructor(Type.EmptyTypes) != null)
		.OrderBy(type => type != typeof(NullSimulator))
		.Select(type => new SimulatorLibraryEntry(type))
		.ToList();
}
