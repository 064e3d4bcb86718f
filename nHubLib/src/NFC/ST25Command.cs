/*
 * Collects ST25 NFC tag command codes as byte constants, grouped into static configuration, block
 * access, dynamic configuration and fast transfer.
 */
namespace nHubLib.NFC;

public static class ST25Command
{
	// Static configuration
	public const byte ReadConfiguration = 0xA0;

	// Multi-word reading / writing
	public const byte WriteSingleBlock = 0x21;
	/// <summary>
	/// These are byte constants rather than an enum, so each code goes straight into a command byte
	/// buffer without a cast.
	/// </summary>
	public const byte ReadMultipleBlocks = 0x23;
	public const byte WriteMultipleBlocks = 0x24;
	public const byte ExtendedReadMultipleBlocks = 0x33;
	public const byte ExtendedWriteMultipleBlocks = 0x34;
	public const byte ReadMultipleBlocksSecurity = 0x2C;

	// Dynamic configuration
	public const byte ManageGPO = 0xA9;
	public const byte WriteMessage = 0xAA;
	public const byte ReadMessageLength = 0xAB;
	public const byte ReadMessage = 0xAC;
	public const byte ReadDynamicConfiguration = 0xAD;
	public const byte WriteDynamicConfiguration = 0xAE;

	// Fast transfer mode
	public const byte FastWriteMessage = 0xCA;
	public const byte FastReadMessageLength = 0xCB;
	public const byte FastReadMessage = 0xCC;
}
