/*
 * Describes one port's settings: output routing mask, label, baud rate, and whether it backs up an
 * input.
 */
namespace nHubLib.Configuration;

public interface IPortConfiguration
{
	uint OutputMask { get; set; }
	string Label { get; }
	bool IsBackup { get; }
	PortIndex BackupForInput { get; }
	int BaudRate { get; set; }
}
