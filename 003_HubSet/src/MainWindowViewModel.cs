using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using nHubLib;
using nHubLib.Firmware;
using nHubLib.Utilities;
using nHubLibUI.Reporting;

namespace HubSet;

/// <summary>
/// Joins MainWindow to UIContext: the connection (USB and NFC found by polling, network by
/// address), the configuration (send, settings files, reset, routing between the port boxes),
/// firmware, self test, reports and the application window. Built on the UI thread.
/// </summary>
public sealed class MainWindowViewModel : INotifyPropertyChanged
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

    /// <summary>
    /// Where xUpdateManager finds Versions.json and the installers. This is a placeholder: set it to
    /// the real update site before release.
    /// </summary>
    private const string UpdateSiteUrl = "https://updates.example.com/hubset/";

    private readonly UIContext _context = UIContext.Instance;
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private readonly Dictionary<PortIndex, SinglePortBox> _portBoxes = [];
    private IDisposable? _statusSubscription;
    private PortIndex _selectedInput = PortIndex.Invalid;
    private bool _firmwareFilterOverride;
    private bool _upgrading;
    private CancellationTokenSource _snapshotCancellation = new();
    private FirmwareEntry? _selectedFirmware;
    private int _progressPercentage;
    private string _statusText = "";
    private string _selfTestResults = "";

    public MainWindowViewModel()
    {
        SendToDeviceCommand = new DelegateCommand(_context.SendConfigToDevice);
        LoadSettingsCommand = new DelegateCommand(LoadSettings);
        SaveSettingsCommand = new DelegateCommand(SaveSettings);
        SaveReportCommand = new DelegateCommand(SaveReport, () => Capabilities.AllowDocumentationSave);
        PortStatusCommand = new DelegateCommand(() => USBHubUI.ShowStatistics(_context), () => ApplicationConnected);
        WriteFirmwareCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteFirmwareAsync, SelectedFirmware), () => SelectedFirmware != null);
        WriteBootloaderCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteBootloaderAsync, _context.Firmware.Bootloader()), () => Capabilities.AllowBootloaderUpdate);
        WriteDisplayFirmwareCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteDisplayFirmwareAsync, _context.Firmware.DisplayFirmware()), () => Capabilities.AllowNDisplayUpdate);
        ConfirmUpgradeCommand = new DelegateCommand(_context.ConfirmFirmwareUpdate, () => _context.ConnectedViaUdp);
        ConnectNetworkCommand = new AsyncDelegateCommand(() => _context.ConnectToNetworkDevice(NetworkAddress), () => Capabilities.AllowNetworkConnection);
        DisconnectNetworkCommand = new DelegateCommand(_context.DisconnectNetwork, () => _context.ConnectedViaUdp);
        SelfTestCommand = new AsyncDelegateCommand(RunSelfTest, () => Capabilities.ShowSelfTestPage && ApplicationConnected);
        SnapshotCommand = new AsyncDelegateCommand(TakeSnapshot, () => ApplicationConnected);
        CancelSnapshotCommand = new DelegateCommand(() => _snapshotCancellation.Cancel());
        ApplicationWindowCommand = new DelegateCommand(ShowApplicationWindow, () => _context.ApplicationHasWindow);
        RebootCommand = new DelegateCommand(_context.RebootDevice, () => _context.DeviceFound);

        RelayBox.ConfigureButtonClicked += (_, e) => USBHubUI.ConfigureRelay(_context, e.RelayNumber);
        _context.PropertyChanged += ContextPropertyChanged;
        ShowPorts(_defaultPorts);
    }

    public DelegateCommand SendToDeviceCommand { get; }
    public DelegateCommand LoadSettingsCommand { get; }
    public DelegateCommand SaveSettingsCommand { get; }
    public DelegateCommand SaveReportCommand { get; }
    public DelegateCommand PortStatusCommand { get; }
    public DelegateCommand WriteFirmwareCommand { get; }
    public DelegateCommand WriteBootloaderCommand { get; }
    public DelegateCommand WriteDisplayFirmwareCommand { get; }
    public DelegateCommand ConfirmUpgradeCommand { get; }
    public DelegateCommand ConnectNetworkCommand { get; }
    public DelegateCommand DisconnectNetworkCommand { get; }
    public DelegateCommand SelfTestCommand { get; }
    public DelegateCommand SnapshotCommand { get; }
    public DelegateCommand CancelSnapshotCommand { get; }
    public DelegateCommand ApplicationWindowCommand { get; }
    public DelegateCommand RebootCommand { get; }

    private IEditorCapabilities Capabilities => _context.Firmware.GetCapabilities();

    private bool ApplicationConnected => _context.DeviceFound && !_context.BootloaderRunning;

    public string ProductName => Capabilities.ProductName;

    public bool AllowWebUpdate => Capabilities.AllowWebUpdate;

    public bool ConfigNeedsSaving => _context.ConfigNeedsSaving;

    public string HardwareInfo => _context.HardwareInfo;

    public string FirmwareInfo => !_context.DeviceFound ? "" : _context.BootloaderRunning
        ? $"Bootloader build {_context.BuildNumber}"
        : $"Application: {_context.ApplicationTag} build {_context.BuildNumber}";

    public string? ProjectTitle
    {
        get => _context.Configuration.ProjectTitle;
        set
        {
            _context.Configuration.ProjectTitle = value;
            _context.ConfigNeedsSaving = true;
        }
    }

    public string NetworkAddress { get; set; } = "";

    /// <summary>
    /// With a device connected, only firmware for its product is offered, and with restricted
    /// updates only its own application. Ctrl+Shift lifts the filter.
    /// </summary>
    public IEnumerable<FirmwareEntry> FirmwareEntries => _context.Firmware.Entries
        .Where(fw => _firmwareFilterOverride || !_context.DeviceFound ||
                     (fw.SupportsProductType(_context.ProductType) &&
                      (!Capabilities.RestrictedFirmwareUpdates || fw.Tag == _context.ApplicationTag)))
        .ToList();

    public FirmwareEntry? SelectedFirmware
    {
        get => _selectedFirmware;
        set
        {
            _selectedFirmware = value;
            OnPropertyChanged();
        }
    }

    public int ProgressPercentage
    {
        get => _progressPercentage;
        private set
        {
            _progressPercentage = value;
            OnPropertyChanged();
        }
    }

    public string StatusText
    {
        get => _statusText;
        private set
        {
            _statusText = value;
            OnPropertyChanged();
        }
    }

    public string SelfTestResults
    {
        get => _selfTestResults;
        private set
        {
            _selfTestResults = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<SinglePortBox> InputPorts { get; } = [];
    public ObservableCollection<SinglePortBox> OutputPorts { get; } = [];
    public RelayOutBox RelayBox { get; } = new();

    /// <summary>
    /// Polls UIContext, then follows the connection: a connected application shows its present
    /// ports with live status, anything else the default ports.
    /// </summary>
    public void CheckForConnection()
    {
        _context.CheckForConnection();
        var live = ApplicationConnected && !_upgrading;
        if (live == (_statusSubscription is not null))
            return;
        StopStatusUpdates();
        if (live)
            StartStatusUpdates();
        else
            ShowPorts(_defaultPorts);
    }

    public void ResetSettings() => _context.ResetConfigToDefault();

    public void ToggleFirmwareFilterOverride()
    {
        _firmwareFilterOverride = !_firmwareFilterOverride;
        OnPropertyChanged(nameof(FirmwareEntries));
    }

    public async Task CheckForUpdates()
    {
        using var updateManager = new xUpdateManager(UpdateSiteUrl, ProductName);
        var progress = new Progress<int>(percentage => ProgressPercentage = percentage);
        var updateInfo = await updateManager.CheckForUpdate(progress);
        var release = updateInfo?.ReleasesToApply.FirstOrDefault();
        if (release is null)
        {
            MessageBox.Show("You are running the latest version.", ProductName);
            return;
        }
        // UpdateApp starts the downloaded installer and exits HubSet.
        if (MessageBox.Show($"Version {release.Version} is available. Install it now?", ProductName, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            await updateManager.UpdateApp(progress, CancellationToken.None);
    }

    private void ContextPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A network connection reads the configuration on a worker thread, and the port boxes
        // must be touched on the UI thread.
        _dispatcher.Invoke(() =>
        {
            OnPropertyChanged(e.PropertyName);
            RefreshPorts();
        });
    }

    private void ShowPorts(IEnumerable<PortIndex> ports)
    {
        _portBoxes.Clear();
        InputPorts.Clear();
        OutputPorts.Clear();
        _selectedInput = PortIndex.Invalid;
        foreach (var port in ports)
        {
            var box = new SinglePortBox(port);
            box.SelectClicked += PortSelectClicked;
            box.ConfigureButtonClicked += (_, e) =>
            {
                if (USBHubUI.ConfigurePort(_context, e.PortIndex))
                    RefreshPorts();
            };
            box.TraceButtonClicked += (_, e) => USBHubUI.ShowTrace(_context, e.PortIndex);
            USBHubUI.AddPortMenu(_context, box);
            _portBoxes[port] = box;
            (port.IsOutput() ? OutputPorts : InputPorts).Add(box);
        }
        RefreshPorts();
    }

    /// <summary>
    /// The selected input is highlighted together with every output it is routed to.
    /// </summary>
    private void RefreshPorts()
    {
        foreach (var (port, box) in _portBoxes)
        {
            var selected = port == _selectedInput ||
                           (_selectedInput != PortIndex.Invalid && port.IsOutput() &&
                            _context.RouteIsActive(_selectedInput, port) != RouteType.NoRoute);
            box.UpdateConfig(_context.Configuration.GetPortConfig(port), selected);
        }
    }

    /// <summary>
    /// Clicking an input selects it (again: deselects it); clicking an output then switches the
    /// route from the selected input to that output on or off.
    /// </summary>
    private void PortSelectClicked(object? sender, PortClickEventArgs e)
    {
        if (!e.PortIndex.IsOutput())
            _selectedInput = _selectedInput == e.PortIndex ? PortIndex.Invalid : e.PortIndex;
        else if (_selectedInput != PortIndex.Invalid)
            _context.ToggleOutputEnable(_selectedInput, e.PortIndex);
        RefreshPorts();
    }

    private void StartStatusUpdates()
    {
        // A failed read ends the subscription; the next connection check starts a new one.
        _statusSubscription = new nHubDevice(_context.ConnectionManager).PortStatusObservable
                                    .ObserveOn(SynchronizationContext.Current!)
                                    .Subscribe(ShowPortStatus, _ => StopStatusUpdates());
    }

    private void StopStatusUpdates()
    {
        _statusSubscription?.Dispose();
        _statusSubscription = null;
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

    private const string SettingsFileFilter = "nHub settings (*.json)|*.json|All files (*.*)|*.*";

    private void LoadSettings()
    {
        var dialog = new OpenFileDialog { Filter = SettingsFileFilter };
        if (dialog.ShowDialog() == true)
            _context.ReadConfigurationFromFile(dialog.FileName);
    }

    private void SaveSettings()
    {
        var dialog = new SaveFileDialog { Filter = SettingsFileFilter, DefaultExt = "json" };
        if (dialog.ShowDialog() == true)
            _context.SaveConfigurationToFile(dialog.FileName);
    }

    private void SaveReport()
    {
        var dialog = new SaveFileDialog { Filter = "PDF files (*.pdf)|*.pdf", DefaultExt = "pdf" };
        if (dialog.ShowDialog() != true)
            return;
        var report = new PdfReport();
        report.GenerateReport(_context.Configuration);
        using var stream = File.Create(dialog.FileName);
        report.SaveReport(stream);
    }

    /// <summary>
    /// Status polling stops for the upgrade, which disconnects and reconnects the device.
    /// </summary>
    private async Task RunUpgrade(Func<FirmwareEntry, Progress<ProgressReport>?, Task> upgrade, FirmwareEntry? entry)
    {
        if (entry is not { IsValid: true })
        {
            MessageBox.Show("This firmware is not available.");
            return;
        }
        _upgrading = true;
        StopStatusUpdates();
        try
        {
            await upgrade(entry, new Progress<ProgressReport>(report =>
            {
                ProgressPercentage = report.Percentage;
                StatusText = report.Text;
            }));
        }
        // An unsigned image or one without a build for this product is refused with a message.
        catch (Exception e) when (e is InvalidOperationException or ArgumentException)
        {
            MessageBox.Show(e.Message);
        }
        finally
        {
            _upgrading = false;
        }
    }

    private async Task RunSelfTest()
    {
        SelfTestResults = "";
        var progress = new Progress<string>(line => SelfTestResults += line + Environment.NewLine);
        var passed = await new SelfTester(_context.ConnectionManager).RunTests(progress, CancellationToken.None);
        StatusText = passed ? "Self test passed" : "Self test FAILED";
    }

    /// <summary>
    /// Records for 30 seconds, shows the result and offers to save it; Cancel Snapshot stops it.
    /// </summary>
    private async Task TakeSnapshot()
    {
        _snapshotCancellation = new CancellationTokenSource();
        var snapshot = await _context.CollectSnapshot(_snapshotCancellation.Token, new Progress<int>(percentage => ProgressPercentage = percentage));
        SelfTestResults = snapshot;
        if (_snapshotCancellation.IsCancellationRequested)
            return;
        var dialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt", DefaultExt = "txt" };
        if (dialog.ShowDialog() == true)
            File.WriteAllText(dialog.FileName, snapshot);
    }

    private void ShowApplicationWindow()
    {
        _context.CreateApplicationWindow()?.ShowDialog();
        // The window may have changed the configuration.
        OnPropertyChanged(nameof(ConfigNeedsSaving));
        RefreshPorts();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        DelegateCommand.UpdateCommands(this);
    }
}
