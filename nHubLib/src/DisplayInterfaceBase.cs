/*
 * Drives a display through two abstract send operations that subclasses implement, one that reads
 * a reply and one that does not. SetDisplay packs brightness and elements into one display-set
 * sentence, and the input reply fills the encoder, button-time and switch-mask fields behind the
 * public properties. A firmware upgrade must run in order: erase the staging area, write the image
 * there page by page, then send a copy command so the unit moves it to flash start and reboots. No
 * upgrade step waits for a reply, so fixed delays pace each command.
 */
using nHubLib.DeviceComms;
using nHubLib.Firmware;
using nHubLib.Utilities;
using System;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace nHubLib;

public abstract class DisplayInterfaceBase
{
    const string DisplaySetSentenceType = "PAMXNDS";
    const string DisplayInputSentenceType = "PAMXNDI";

    const string WriteFlashSentenceType = "PAMXWRFL";
    const string EraseFlashSentenceType = "PAMXESFL";
    const string CopyFlashSentenceType = "PAMXCPFL";


    private int _encoderCount;
    private int _buttonTime;
    private int _switchMask;


    // Address of the flash memory
    const int FlashStartAddress = 0x400000;

    /// <summary>
    /// Staging starts 128K above flash start, at 0x420000, and spans 0x20000 bytes.
    /// </summary>
    const int StagingAreaStartAddress = FlashStartAddress + 0x20000;
    const int StagingAreaLength = 0x20000; // 128K bytes

    protected abstract NmeaSentence SendPacketAndWaitForReply(byte[] txPacket);
    protected abstract void SendPacketWithoutReply(byte[] txPacket);

    public int EncoderCount => _encoderCount;

    public int SwitchMask => _switchMask;

    public int ButtonTime => _buttonTime;

    public void SetDisplay(int percentageBrightness, int x, int y, int height, string format, params object[] args)
    {
        var text = string.Format(format, args);
        SetDisplay(percentageBrightness, new DisplayElement(x, y, height, text));
    }

    public void SetDisplay(int percentageBrightness, params DisplayElement[] elements)
    {
        // New elements override existing element at same position
        var txPacket = NmeaSentence.MakeTxPacket("{0},{1},{2}", DisplaySetSentenceType, percentageBrightness, string.Join(",", elements.Select(element => element.ToNmea())));

        // PAMXNDI,<encoder>,<switch time>,<buttons>
        var reply = SendPacketAndWaitForReply(txPacket);
        // Only a display-input reply updates the fields, so any other reply type leaves the last
        // values in place.
        ProcessReply(reply);
    }

    private void ProcessReply(NmeaSentence reply)
    {
        if (reply.MessageType == DisplayInputSentenceType)
        {
            // Tokens are read as doubles and truncated to int.
            _encoderCount = (int)reply.SafeDoubleToken(0);
            _buttonTime = (int)reply.SafeDoubleToken(1);
            _switchMask = (int)reply.SafeDoubleToken(2);
        }
    }

    public async Task UpgradeFirmwareAsync(FirmwareEntry entry, IProgress<ProgressReport> progress)
    {
        // First erase the staging area
        await EraseStagingArea(progress);

        // Next write the staging area
        await WriteFirmwareToStagingArea(entry.GetImage(ProductType.nHubB, false), progress);

        // Copy from staging to main
        await CopyFirmwareAndReboot(entry.GetImage(ProductType.nHubB, false));

        progress.Report(new(100, "Display Update Complete"));
    }
    

    /// <summary>
    /// The command carries destination, source, image length and CRC. The unit reboots, so no reply
    /// is read and a fixed wait is used instead.
    /// </summary>
    private async Task CopyFirmwareAndReboot(byte[] image)
    {
        // The CRC covers only the real image length, not the zero padding written to the last
        // page.
        var crc = new Crc32();
        crc.AppendToChecksum(image, 0, image.Length);

        // e.g. !PAMXCPFL,283342,,1212,8,43091241,*3E
        var cmd = NmeaSentence.MakeTxPacket("{0},{1},{2},{3},{4},{5}", CopyFlashSentenceType, -1, FlashStartAddress, StagingAreaStartAddress, image.Length, crc.Value);

        // Do not wait for a reply
        SendPacketWithoutReply(cmd);

        // Wait one second for the firmware to be copied and the unit to reboot.
        await Task.Delay(1000);
    }

    private async Task SeizeComms()
    {
        // Disable the autotransmit of PAMXDI blocks, and cause the PIC to time out on RS422
        SendPacketWithoutReply(new byte[] { 0x0d, 0x0a });
        // Pause so the unit stops autotransmitting before commands follow.
        await Task.Delay(200);
    }


    private async Task EraseStagingArea(IProgress<ProgressReport> progress)
    {
        await SeizeComms();

        progress.Report(new(0, "Erasing flash"));

        // Wipe out the staging area
        // e.g. !PAMXESFL,283342,,AFD2,1
        var cmd = NmeaSentence.MakeTxPacket("{0},{1},{2},{3}", EraseFlashSentenceType, -1, StagingAreaStartAddress, StagingAreaLength);


        SendPacketWithoutReply(cmd);

        // Erase is not acknowledged, so three seconds are allowed before writing starts.
        await Task.Delay(3000);
    }

    private async Task WriteFirmwareToStagingArea(byte[] image, IProgress<ProgressReport> progress)
    {
        await SeizeComms();

        const int pageSize = 512;
        // Ceiling division: a 1025-byte image gives (1025+511)/512 = 3 pages.
        var pageCount = (image.Length + pageSize - 1) / pageSize;
        var pageIndex = 0;
        while (pageIndex < pageCount)
        {
            // Report progress
            progress.Report(new(100 * pageIndex / pageCount, "Writing flash memory"));

            // Set up the unit to program a page
            await WriteFirmwarePage(image, pageIndex * pageSize);
            pageIndex++;
        }
    }

    private async Task WriteFirmwarePage(byte[] image, int offset)
    {
        const int chunkSize = 32;
        const int pageSize = 512;
        var chunkOffset = 0;
        while (chunkOffset < pageSize)
        {
            // Each chunk starts zeroed, so bytes past the image end go out as zeros and every page
            // sends all 16 chunks. With 1025 bytes, page 2 copies one byte.
            var chunk = new byte[chunkSize];

            var address = offset + chunkOffset;
            if (address < image.Length)
            {
                var byteCount = Math.Min(chunk.Length, image.Length - address);
                Array.Copy(image, address, chunk, 0, byteCount);
            }

            // The chunk offset here is relative to the page (0 to 480), and the 32 bytes go as 64
            // hex characters.
            var cmd = NmeaSentence.MakeTxPacket("{0},{1},{2},{3}", WriteFlashSentenceType, -1, chunkOffset, string.Concat(chunk.Select(by => by.ToString("x2"))));
            SendPacketWithoutReply(cmd);

            await Task.Delay(10);

            chunkOffset += chunkSize;
        }

        // Finalize the page
        var pageCmd = NmeaSentence.MakeTxPacket("{0},{1},{2}", WriteFlashSentenceType, -1, offset + StagingAreaStartAddress);
        // The finalize command gives the page's absolute staging address. Page 2, for example,
        // maps to 0x420000 + 1024 = 0x420400.
        SendPacketWithoutReply(pageCmd);
        await Task.Delay(10);
    }




}
