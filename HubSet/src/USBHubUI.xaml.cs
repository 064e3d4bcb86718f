using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using nHubLib;
using nHubLib.Configuration;

namespace HubSet;

/// <summary>
/// The hub as the main window shows it: a SinglePortBox for each port, outputs above the
/// RelayOutBox and inputs below. Clicking a port selects it and highlights the ports routed to or
/// from it; Ctrl+click on an output switches the route from the selected input. A box's buttons
/// open the port's configuration form and its trace window, its context menu the StatusWindow
/// ("Show Statistics"), and the relay box the relay forms. Every window is owned by the main window.
/// </summary>
public partial class USBHubUI : UserControl
{
    /// <summary>
    /// The ports shown without a connected application: those GetAllPortStatus marks present
    /// below build 120.
    /// </summary>
    private static readonly PortIndex[] _defaultPorts =
    [
        PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6,
        PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5, PortIndex.Out6,
        PortIndex.Nmea2000In, PortIndex.Nmea2000Out, PortIndex.EthernetIn, PortIndex.EthernetOut
    ];

    private readonly UIContext _context = UIContext.Instance;
    private readonly Dictionary<PortIndex, SinglePortBox> _portBoxes = [];
    private IDisposable? _statusSubscription;
    private PortIndex _selectedPort = PortIndex.Invalid;

    public USBHubUI()
    {
        InitializeComponent();
        // A network connection reads the configuration on a worker thread, and the boxes must be
        // touched on the UI thread.
        _context.PropertyChanged += (_, _) => Dispatcher.Invoke(RefreshPorts);
        ShowPorts(_defaultPorts);
    }

    private static Window Owner => Application.Current.MainWindow;

    /// <summary>
    /// Called on each connection check: a connected application shows its present ports with live
    /// status, anything else the default ports. A failed status read ends the updates; the next
    /// call starts them again.
    /// </summary>
    public void FollowConnection(bool live)
    {
        if (live == (_statusSubscription is not null))
            return;
        StopStatusUpdates();
        if (live)
            _statusSubscription = new nHubDevice(_context.ConnectionManager).PortStatusObservable
                                      .ObserveOn(SynchronizationContext.Current!)
                                      .Subscribe(ShowPortStatus, _ => StopStatusUpdates());
        else
            ShowPorts(_defaultPorts);
    }

    private void StopStatusUpdates()
    {
        _statusSubscription?.Dispose();
        _statusSubscription = null;
    }

    private void ShowPorts(IEnumerable<PortIndex> ports)
    {
        _portBoxes.Clear();
        InputPanel.Children.Clear();
        OutputPanel.Children.Clear();
        _selectedPort = PortIndex.Invalid;
        foreach (var port in ports)
        {
            var box = new SinglePortBox(port);
            box.SelectClicked += PortSelectClicked;
            box.ConfigureButtonClicked += PortConfigureButtonClicked;
            box.TraceButtonClicked += (_, e) => ShowTrace(e.PortIndex);
            AddPortMenu(box);
            _portBoxes[port] = box;
            (port.IsOutput() ? OutputPanel : InputPanel).Children.Add(box);
        }
        RefreshPorts();
    }

    /// <summary>
    /// The selected port is highlighted together with every port it has a route with.
    /// </summary>
    private void RefreshPorts()
    {
        foreach (var (port, box) in _portBoxes)
            box.UpdateConfig(_context.Configuration.GetPortConfig(port), port == _selectedPort || IsRoutedToSelection(port));
    }

    private bool IsRoutedToSelection(PortIndex port)
    {
        if (_selectedPort == PortIndex.Invalid || port.IsOutput() == _selectedPort.IsOutput())
            return false;
        return port.IsOutput()
            ? _context.RouteIsActive(_selectedPort, port) != RouteType.NoRoute
            : _context.RouteIsActive(port, _selectedPort) != RouteType.NoRoute;
    }

    /// <summary>
    /// A click selects the port (again: deselects it). A Ctrl+click on an output while an input is
    /// selected switches the route between them instead.
    /// </summary>
    private void PortSelectClicked(object? sender, PortClickEventArgs e)
    {
        if (e.CtrlPressed && e.PortIndex.IsOutput() && _selectedPort != PortIndex.Invalid && !_selectedPort.IsOutput())
            _context.ToggleOutputEnable(_selectedPort, e.PortIndex);
        else
            _selectedPort = _selectedPort == e.PortIndex ? PortIndex.Invalid : e.PortIndex;
        RefreshPorts();
    }

    /// <summary>
    /// The boxes follow the ports the device reports present; a status without any (no link)
    /// leaves them as they are.
    /// </summary>
    private void ShowPortStatus(IReadOnlyDictionary<PortIndex, PortStatus> status)
    {
        var present = status.Where(s => s.Value.physicallyPresent).Select(s => s.Key).ToList();
        if (present.Count > 0 && !present.SequenceEqual(_portBoxes.Keys))
            ShowPorts(present);
        foreach (var (port, box) in _portBoxes)
        {
            if (status.TryGetValue(port, out var portStatus))
                box.UpdateStatus(_context.Configuration.GetPortConfig(port), portStatus);
        }
    }

    private void AddPortMenu(FrameworkElement portBox)
    {
        var showStatistics = new MenuItem { Header = "Show Statistics" };
        showStatistics.Click += (_, _) => ShowStatistics(_context);
        var menu = new ContextMenu { Items = { showStatistics } };
        // StatusWindow reads the device as it opens, so the item is offered only while an
        // application is connected.
        menu.Opened += (_, _) => showStatistics.IsEnabled = _context.DeviceFound && !_context.BootloaderRunning;
        portBox.ContextMenu = menu;
    }

    public static void ShowStatistics(UIContext context) => new StatusWindow(context) { Owner = Owner }.Show();

    private void ShowTrace(PortIndex port)
    {
        var viewModel = new TraceWindowViewModel(_context, port, _context.Configuration.GetPortConfig(port).BaudRate);
        var window = new TraceWindow { DataContext = viewModel, Owner = Owner, Title = $"Trace - {port.GetPortName()}" };
        // Closing the window ends the trace subscription.
        window.Closed += (_, _) => viewModel.Dispose();
        window.Show();
    }

    /// <summary>
    /// NMEA 2000 ports have no form, so nothing opens for them.
    /// </summary>
    private void PortConfigureButtonClicked(object? sender, PortClickEventArgs e)
    {
        var configuration = _context.Configuration.GetPortConfig(e.PortIndex);
        Window? form = configuration switch
        {
            EthernetConfiguration ethernet => new EthernetConfigurationForm { DataContext = new EthernetConfigurationFormViewModel { PortConfiguration = ethernet } },
            // PortIndex is set first: the command availability that PortConfiguration's setter
            // refreshes reads it.
            PortConfiguration serial => new SerialPortConfigurationForm { DataContext = new SerialPortConfigurationFormViewModel { PortIndex = e.PortIndex, PortConfiguration = serial } },
            _ => null
        };
        if (form is null || !ShowForm(form, configuration))
            return;
        _context.RunPostConfigurationFormChecks(e.PortIndex);
        _context.ConfigNeedsSaving = true;
        RefreshPorts();
    }

    private void RelayBox_ConfigureButtonClicked(object? sender, RelayClickEventArgs e)
    {
        var configuration = e.RelayNumber == 1 ? _context.Configuration.Relay1 : _context.Configuration.Relay2;
        var form = new RelayConfigurationForm { DataContext = new RelayConfigurationFormViewModel { PortName = $"RELAY {e.RelayNumber}", PortConfiguration = configuration } };
        if (ShowForm(form, configuration))
            _context.ConfigNeedsSaving = true;
    }

    /// <summary>
    /// The form models write straight through to the configuration, so its settable properties
    /// are saved first and put back when the form is cancelled.
    /// </summary>
    private static bool ShowForm(Window form, object configuration)
    {
        var properties = configuration.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite).ToList();
        var saved = properties.Select(p => p.GetValue(configuration)).ToList();
        form.Owner = Owner;
        if (form.ShowDialog() == true)
            return true;
        for (var i = 0; i < properties.Count; i++)
            properties[i].SetValue(configuration, saved[i]);
        return false;
    }
}
