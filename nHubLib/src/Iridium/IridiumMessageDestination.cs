/*
 * Selects which unit an Iridium message is addressed to; values start at 1, not 0.
 */
namespace nHubLib.Iridium;

public enum IridiumMessageDestination
{
	MCU = 1,
	PCU = 2
}
