namespace nHubLib.GearSimulation;

/// <summary>
/// Marks a simulator property that SimulationEntry.GetParameters offers for editing.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class EditableParameterAttribute : Attribute
{
	public EditableParameterAttribute(string description, string units)
	{
		Description = description;
		Units = units;
	}

	public string Description { get; }
	public string Units { get; }
}
