/*
 * Firmware entry placeholder whose IsValid always reports false.
 */
namespace nHubLib.Firmware;

public class NullFirmwareEntry : FirmwareEntry
{
    public override bool IsValid => false;
}
