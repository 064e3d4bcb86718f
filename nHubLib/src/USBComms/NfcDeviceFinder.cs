/*
 * Finds a hub by reading its product information through a smart card reader. On reader errors it
 * either resets all readers or records that the reader is missing. A separate path reads
 * NHREADME.TXT from a drive root into DeviceInfo, and only that path sets DeviceFound.
 * SafelyReadApplicationTag runs that path on a fresh finder, so this instance's state is left
 * alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using nHubLib.DeviceComms;
using nHubLib.NFC;
using Serilog;

namespace nHubLib.USBComms;

public class NfcDeviceFinder : IDeviceFinder
{
    private readonly SmartCardReader _reader;

    public NfcDeviceFinder(SmartCardReader reader)
    {
        _reader = reader;
    }

    /// <summary>
    /// Returns an empty DeviceInformation whenever the product info is invalid or a smart card
    /// error is caught; other exception types pass to the caller. ReaderNotAvailable is not cleared
    /// here, so once set it stays set until a caller resets it.
    /// </summary>
    public DeviceInformation FindDevice()
    {
        DeviceFound = false;
        try
        {
            var productInfo = NfcHubConnection.ReadProductInfo(_reader, CancellationToken.None);
            if (productInfo.IsValid)
            {
                return new DeviceInformation(productInfo);
            }
        }
        catch (SmartCardException e)
        {
            Log.Error(e, @"Caught SC exception {Code}", e.ResultCode);
            if (e.ResultCode == SCardResult.UnresponsiveCard)
            {
                SmartCardReaderEnumerator.ResetAllReaders(CancellationToken.None);
            }
            else if (e.ResultCode == SCardResult.UnknownReader)
            {
                ReaderNotAvailable = true;
            }
        }
        return new DeviceInformation();
    }

    public bool AutomaticallyAttemptConnection => true;

    public bool ReaderNotAvailable
    {
        get ;
        set ;
    }

    private void SafelyCheckDrive(char driveLetter)
    {
        try
        {
            var info = Path.Combine($"{driveLetter}:\\", "NHREADME.TXT");
            if (File.Exists(info))
            {
                var lines = File.ReadAllLines(info);

                // An empty file makes First throw, which the catch swallows, leaving DeviceFound
                // false.
                ReadInfoLine(driveLetter, lines.First().Split(' ', StringSplitOptions.RemoveEmptyEntries));

                DeviceFound = true;
            }
        }
        catch (Exception)
        {
        }
    }

    public string? SafelyReadApplicationTag(char driveLetter)
    {
        try
        {
            NfcDeviceFinder finder = new(_reader);
            finder.SafelyCheckDrive(driveLetter);
            return finder.DeviceInfo.ApplicationTag;
        }
        catch (Exception)
        {
        }

        return null;
    }

    private void ReadInfoLine(char driveLetter, string[] infoLineTokens)
    {
        DeviceInfo = new DeviceInformation(driveLetter, infoLineTokens);
    }

    private DeviceInformation DeviceInfo { get; set; }

    public bool DeviceFound { get; private set; }
}
