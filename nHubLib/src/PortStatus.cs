/*
 * Per-port traffic counters and link state; this is a mutable struct, so every assignment copies
 * all fields.
 */
namespace nHubLib;

public struct PortStatus
{
	public int goodSentencesTransferred;
	public int sentencesPassedFiltering;
	public int linesTransferred;
	public int checksumErrors;
	public int bytesTransferred;
	public int serialBufferOverflows;
	public int sentenceOverflows;
	public bool isActive;
	public int bytesInCurrentSecond;
	public int capacityPercentage;
	public bool physicallyPresent;
	public int actualBaudRate;
}
