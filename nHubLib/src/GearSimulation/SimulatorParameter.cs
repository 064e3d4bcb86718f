namespace nHubLib.GearSimulation;

/// <summary>
/// One editable property of a simulator: its name, type and current (or edited) value.
/// </summary>
public class SimulatorParameter
{
	public SimulatorParameter(string propertyName, Type propertyType, string description, object? value, string units)
	{
		PropertyName = propertyName;
		PropertyType = propertyType;
		Description = description;
		Value = value;
		Units = units;
	}

	public string PropertyName { get; }
	public Type PropertyType { get; }
	public string Description { get; }
	public object? Value { get; set; }
	public string Units { get; }
}
