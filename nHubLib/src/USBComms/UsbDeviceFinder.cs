/*
 * Looks for a hub among removable drives by checking each drive root for NHREADME.TXT and parsing
 * the first line's space-separated tokens into a DeviceInformation. FindDevice returns the first
 * drive that succeeds, in the order the system lists drives, or an empty DeviceInformation if none
 * does. SafelyReadApplicationTag runs the same check for one drive on a fresh finder and returns
 * null if anything throws.
 */
using System;
using System.IO;
using System.Linq;
using nHubLib.DeviceComms;

namespace nHubLib.USBComms;

public class UsbDeviceFinder : IDeviceFinder
{
    public DeviceInformation FindDevice()
    {
        DeviceFound = false;
        foreach (var drive in DriveInfo.GetDrives().Where(info => info.DriveType == DriveType.Removable))
        {
            SafelyCheckDrive(drive.Name[0]);
            if (DeviceFound)
                return DeviceInfo;
        }
        return new DeviceInformation();
    }

    public bool AutomaticallyAttemptConnection => true;

    private void SafelyCheckDrive(char driveLetter)
    {
        try
        {
            var info = Path.Combine($"{driveLetter}:\\", "NHREADME.TXT");
            if (File.Exists(info))
            {
                var lines = File.ReadAllLines(info);
                // Runs of spaces produce no empty tokens, and an empty file makes First throw,
                // which leaves DeviceFound false.
                ReadInfoLine(driveLetter, lines.First().Split(' ', StringSplitOptions.RemoveEmptyEntries));
                DeviceFound = true;
            }
        }
        catch (Exception)
        {
        }
    }

    public static string SafelyReadApplicationTag(char driveLetter)
    {
        try
        {
            UsbDeviceFinder finder = new();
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
