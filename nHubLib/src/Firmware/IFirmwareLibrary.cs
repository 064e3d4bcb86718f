/*
 * Supplies firmware entries, the bootloader and display firmware, and editor capabilities; the
 * attribute keeps public constructors and properties available under trimming.
 */
using System.Diagnostics.CodeAnalysis;

namespace nHubLib.Firmware;

[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.PublicProperties)]
public interface IFirmwareLibrary
{
	IEnumerable<FirmwareEntry> Entries { get; }

	FirmwareEntry Bootloader();

	FirmwareEntry DisplayFirmware();

	IEditorCapabilities GetCapabilities();
}
