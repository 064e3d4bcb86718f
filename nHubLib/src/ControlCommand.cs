/*
 * Numbers the control commands from 1, each member one higher, so FlashErase is 1 and
 * McuBootSetConfirmed is 15.
 */
namespace nHubLib
{
    public enum ControlCommand
    {
        FlashErase = 1,
        JumpToApplication,
        Reboot,
        ReloadConfiguration,
        ClearStatusCounters,
        TransmitData,
        SetRelays,
        SetBootFromFlash,
        TriggerPrint,
        I2CRead,
        I2CWrite,
        AuxIoWrite,
        SPIWrite,
        McuBootSetPending,
        McuBootSetConfirmed,
    }
}
