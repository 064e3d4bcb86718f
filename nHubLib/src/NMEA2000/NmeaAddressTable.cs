/*
 * Keeps one NmeaDeviceInfo per source address, created the first time a message from that address
 * arrives. Each message refreshes the receive time and the device label; address claims and
 * product information also update the device record. FindEquipment broadcasts an address-claim
 * request, feeds the replies into the table, and asks each claiming device for product
 * information.
 */
using nHubLib.Trace;
using Industrial2K;
using nHubLib.NMEA2000.Generation;


namespace nHubLib.NMEA2000;

public class NmeaAddressTable
{
    private readonly Dictionary<byte, NmeaDeviceInfo> _deviceTable = [];

    /// <summary>
    /// Returns true only for the first message from an address. The label is looked up again on
    /// every call, so a claim that changes IsoName also changes the label.
    /// </summary>
    public bool Add(NMEA2000Message message, Nmea2000Configuration configuration)
    {
        var newDevice = false;
        if (!_deviceTable.TryGetValue(message.Source, out var dev))
        {
            dev = new NmeaDeviceInfo { Address = message.Source };
            _deviceTable[message.Source] = dev;
            newDevice = true;
        }

        dev.LastRx = DateTime.UtcNow;
        switch (message.Id.LookupPGN)
        {
            case Pgn.ISOAddressClaim:
                dev.AddAddressClaim(message);
                break;

            case Pgn.ProductInformation:
                dev.AddProductInfo(message);
                break;
        }
        
        dev.DeviceLabel = configuration.GetDeviceLabel(dev.IsoName);
        
        return newDevice;
    }

    /// <summary>
    /// Sorted by address on each enumeration.
    /// </summary>
    public IEnumerable<NmeaDeviceInfo> Devices => _deviceTable.Values.OrderBy(dev => dev.Address);

    /// <summary>
    /// Requests address claims from source 0xfe to 0xff. It then polls the trace every 100 ms for
    /// two seconds, and each claim received adds 250 ms. The linked token cancels after 4 s, so if
    /// the extensions carry the loop past that point, Task.Delay throws instead of the loop ending
    /// normally.
    /// </summary>
    public async Task FindEquipment(nHubDevice nHubDevice, IProgress<string> progress, CancellationToken ct)
    {
        progress ??= new Progress<string>();

        // The trace is cleared first, so only replies to this request are read.
        nHubDevice.ClearTraceBuffer(PortIndex.Nmea2000In);
        var configuration = nHubDevice.ReadConfiguration();

        using var workingCt = CancellationTokenSource.CreateLinkedTokenSource(ct);
        workingCt.CancelAfter(4000);

        nHubDevice.TransmitData(PortIndex.Nmea2000Out, N2K.MakePgnRequest(0xfe, 0xff, Pgn.ISOAddressClaim));
        var endAt = DateTime.UtcNow.AddSeconds(2.0);
        while (DateTime.UtcNow < endAt)
        {
            foreach (var trace in nHubDevice.ReadTrace(PortIndex.Nmea2000In))
            {
                if (trace.AsMessage is DisplayableNmea2000Message msg)
                {
                    progress.Report("Received: " + trace.AsExpandedString);
                    Add(msg.Message, configuration.Nmea2000);

                    if (msg.Message.Id.LookupPGN == Pgn.ISOAddressClaim)
                    {
                        progress.Report($"Sending ProductInformation request to source {msg.Source}");
                        nHubDevice.TransmitData(PortIndex.Nmea2000Out, N2K.MakePgnRequest(0xfe, msg.Message.Source, Pgn.ProductInformation));
                        endAt = endAt.AddMilliseconds(250);
                    }
                }
            }
            
            await Task.Delay(100, workingCt.Token);
        }
    }
}
