namespace nHubLib.Utilities;

/// <summary>
/// One step of a long operation: how far it is, in percent, and what it is doing.
/// </summary>
public record ProgressReport(int Percentage, string Text);
