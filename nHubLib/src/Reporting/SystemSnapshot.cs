/*
 * Writes a text report of one device. The report holds hardware info, a status table, and the
 * trace seen on a fixed list of ports during a timed wait. A second status table and the
 * configuration as JSON follow. Record builds _reportString step by step. Trace subscriptions
 * append each port's records to its own StringBuilder in _portTrace, and those builders are copied
 * into the report after the wait.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using nHubLib.Trace;


namespace nHubLib.Reporting;

public class SystemSnapshot
{
    /// <summary>
    /// Fifteen ports, in the fixed order used for the table columns and the trace sections.
    /// </summary>
    private static readonly PortIndex[] _ports = [PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6, 
                                                  PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5, PortIndex.Out6, 
                                                  PortIndex.Nmea2000In, PortIndex.EthernetIn, PortIndex.EthernetOut];
    
    private readonly nHubDevice _device;
    private StringBuilder _reportString;

    private readonly Dictionary<PortIndex, StringBuilder> _portTrace = [];
    private readonly Dictionary<PortIndex, IDisposable> _subscriptions = [];

    
    public SystemSnapshot(nHubDevice device)
    {
        _device = device;
    }

    /// <summary>
    /// The order matters: subscriptions open after the initial status and close before the trace is
    /// written, so the trace covers only the wait. On cancellation the subscriptions are released
    /// too, and no report is returned.
    /// </summary>
    public async Task<string> Record(TimeSpan duration, CancellationToken cancellation, IProgress<int> progress)
    {
        // A new builder on each call, so a second Record starts an empty report.
        _reportString = new StringBuilder();
        _reportString.AppendLine("Snapshot taken at: " + DateTime.Now);

        _reportString.AppendLine("HubSet version: " + Assembly.GetExecutingAssembly().GetName().Version);
        
        AppendHardwareInfo();
        
        var config = _device.ReadConfiguration();
        
        _reportString.AppendLine("Initial status:");
        AppendStatusBlock(config);
        _reportString.AppendLine("---------------------------------------------------------------");
        
        SubscribeToAllPorts();

        try
        {
            await WaitForSnapshotDuration(duration, cancellation, progress);
        }
        finally
        {
            ReleaseAllSubscriptions();
        }
        
        AppendAllPortTrace(config);
        
        _reportString.AppendLine("Final status:");
        AppendStatusBlock(config);
        
        AppendCurrentConfig(config);

        return _reportString.ToString();
    }

    private void AppendHardwareInfo()
    {
        var sysInfo = _device.GetSystemInfo();
        _reportString.AppendFormat("nHub: HW {0}, software build {1}, MAC {2}\r\n",
                                         sysInfo.ProductType, sysInfo.FirmwareVersion, sysInfo.MacAddress);
    }

    private void SubscribeToAllPorts()
    {
        foreach (var port in _ports)
        {
            _portTrace[port] = new StringBuilder();
            // Each subscription starts a fresh builder for its port, replacing any trace from an
            // earlier Record.
            _subscriptions[port] = _device.ListenToTrace(port).Subscribe(record => RecordTrace(port, record));
        }
    }

    private void ReleaseAllSubscriptions()
    {
        foreach (var subscription in _subscriptions.Values)
            subscription.Dispose();
    }

    private void AppendCurrentConfig(SystemConfiguration config)
    {
        _reportString.AppendLine("---------------------------------------------------------------");
        _reportString.AppendLine("Current Configuration");
        _reportString.AppendLine(config.SerialiseToJson());
    }

    private void AppendAllPortTrace(SystemConfiguration config)
    {
        foreach (var port in _ports)
        {
            _reportString.AppendLine("---------------------------------------------------------------");
            _reportString.AppendFormat("Port: {0} ({1})", port, config.GetPortConfig(port).Label);
            _reportString.AppendLine();
            _reportString.AppendLine(_portTrace[port].ToString());
            _reportString.AppendLine("---------------------------------------------------------------");
        }
    }

    /// <summary>
    /// The delay throws on cancellation, and the check catches a cancellation that arrives just as
    /// a delay finishes. With a 10 s duration and 2.5 s elapsed, 100 × 2500 / 10000 reports 25. A
    /// zero duration skips the loop, so no division takes place.
    /// </summary>
    private static async Task WaitForSnapshotDuration(TimeSpan duration, CancellationToken cancellation, IProgress<int> progress)
    {
        var startTime = DateTime.UtcNow;
        var endTime = startTime.Add(duration);
        while (DateTime.UtcNow < endTime)
        {
            await Task.Delay(100, cancellation);
            cancellation.ThrowIfCancellationRequested();

            var elapsed = (DateTime.UtcNow - startTime).TotalMilliseconds;
            var percentage = (int)Math.Min(100, 100 * elapsed / duration.TotalMilliseconds);
            progress.Report(percentage);
        }
    }

    private void RecordTrace(PortIndex port, ITraceRecord newTrace)
    {
        _portTrace[port].AppendLine(newTrace.AsPrintableString);
    }

    /// <summary>
    /// The two header rows pad each port name and label to 10 characters. Then each public field of
    /// PortStatus, found by reflection, becomes one row. The row shows the field name right-aligned
    /// to 25 characters, then each port's value converted to int.
    /// </summary>
    private void AppendStatusBlock(SystemConfiguration config)
    {
        var status = _device.GetAllPortStatus();

        _reportString.AppendLine("                          " + string.Join(",", _ports.Select(port => $"{port,10}")));
        _reportString.AppendLine("                          " + string.Join(",", _ports.Select(port => $"{config.GetPortConfig(port).Label,10}")));

        foreach (var field in typeof(PortStatus).GetFields())
        {
            _reportString.AppendFormat("{0,25},", field.Name);
            _reportString.AppendLine(string.Join(",", _ports.Select(port => $"{Convert.ToInt32(field.GetValue(status[port])),10}")));
        }
    }
}
