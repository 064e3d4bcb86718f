/*
 * Binds the main window's controls to the shared UIContext singleton. Each button is a command
 * built in the constructor, and most display properties read straight through to the context.
 * Changes the context raises are passed onto the captured UI dispatcher and raised again under the
 * same name. Every raise, local or forwarded, also goes through DelegateCommand.UpdateCommands, so
 * command availability follows the context's state. Firmware writes run through RunUpgrade, which
 * keeps _upgrading set so that PortStatusLive reads false while the device restarts. Each snapshot
 * replaces the cancellation source that Cancel Snapshot signals.
 */
using System.ComponentModel;
using System.Configuration;
using System.IO;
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
/// address), the configuration (send, settings files, reset), firmware, self test, snapshot,
/// reports and the application window; USBHubUI shows the ports and their routing. Built on the
/// UI thread.
/// </summary>
public sealed class MainWindowViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Where UpdateManager finds Versions.json and the installers: the UpdateSiteUrl setting in
    /// App.config.
    /// </summary>
    private static string UpdateSiteUrl => ConfigurationManager.AppSettings["UpdateSiteUrl"] ?? "";

    private readonly UIContext _context = UIContext.Instance;
    /// <summary>
    /// Dispatcher.CurrentDispatcher is read while the object is built, so this is the constructing
    /// thread's dispatcher; ContextPropertyChanged depends on that being the UI thread.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private bool _firmwareFilterOverride;
    private bool _upgrading;
    /// <summary>
    /// TakeSnapshot replaces this source each time it runs, and CancelSnapshotCommand cancels
    /// whichever source is current; a cancel before any snapshot only signals this first one.
    /// </summary>
    private CancellationTokenSource _snapshotCancellation = new();
    private FirmwareEntry? _selectedFirmware;
    private int _progressPercentage;
    private string _statusText = "";
    private string _selfTestResults = "";

    public MainWindowViewModel()
    {
        // The lambdas below read SelectedFirmware, NetworkAddress and the context when a command
        // runs or is checked, not when it is built, so later changes are picked up.
        SendToDeviceCommand = new DelegateCommand(_context.SendConfigToDevice);
        LoadSettingsCommand = new DelegateCommand(LoadSettings);
        SaveSettingsCommand = new DelegateCommand(SaveSettings);
        SaveReportCommand = new DelegateCommand(SaveReport);
        PortStatusCommand = new DelegateCommand(() => USBHubUI.ShowStatistics(_context), () => ApplicationConnected);
        // The bootloader and display firmware entries are looked up in the library each time their
        // command runs; RunUpgrade stops a null or invalid entry with a message.
        WriteFirmwareCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteFirmwareAsync, SelectedFirmware), () => SelectedFirmware != null);
        WriteBootloaderCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteBootloaderAsync, _context.Firmware.Bootloader()));
        WriteDisplayFirmwareCommand = new AsyncDelegateCommand(() => RunUpgrade(_context.WriteDisplayFirmwareAsync, _context.Firmware.DisplayFirmware()));
        ConfirmUpgradeCommand = new DelegateCommand(_context.ConfirmFirmwareUpdate, () => _context.ConnectedViaUdp);
        ConnectNetworkCommand = new AsyncDelegateCommand(() => _context.ConnectToNetworkDevice(NetworkAddress));
        DisconnectNetworkCommand = new DelegateCommand(_context.DisconnectNetwork, () => _context.ConnectedViaUdp);
        SelfTestCommand = new AsyncDelegateCommand(RunSelfTest, () => ApplicationConnected);
        SnapshotCommand = new AsyncDelegateCommand(TakeSnapshot, () => ApplicationConnected);
        CancelSnapshotCommand = new DelegateCommand(() => _snapshotCancellation.Cancel());
        ApplicationWindowCommand = new DelegateCommand(() => _context.CreateApplicationWindow()?.ShowDialog(), () => _context.ApplicationHasWindow);
        RebootCommand = new DelegateCommand(_context.RebootDevice, () => _context.DeviceFound);

        // Every context change is forwarded under its own name, so bindings to pass-through
        // properties such as ConfigNeedsSaving and HardwareInfo refresh without a separate handler
        // for each.
        _context.PropertyChanged += ContextPropertyChanged;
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

    /// <summary>
    /// The main window shows a job's controls only where the firmware library allows it.
    /// </summary>
    public IEditorCapabilities Capabilities => _context.Firmware.GetCapabilities();

    /// <summary>
    /// Self test, snapshot and port statistics need a running application, which means a device is
    /// found and it is not in its bootloader.
    /// </summary>
    private bool ApplicationConnected => _context.DeviceFound && !_context.BootloaderRunning;

    public string ProductName => Capabilities.ProductName;

    public bool ConfigNeedsSaving => _context.ConfigNeedsSaving;

    public string HardwareInfo => _context.HardwareInfo;

    /// <summary>
    /// With a device found in its bootloader at build 42, this reads "Bootloader build 42". With no
    /// device found, it is empty.
    /// </summary>
    public string FirmwareInfo => !_context.DeviceFound ? "" : _context.BootloaderRunning
        ? $"Bootloader build {_context.BuildNumber}"
        : $"Application: {_context.ApplicationTag} build {_context.BuildNumber}";

    public string? ProjectTitle
    {
        get => _context.Configuration.ProjectTitle;
        // This setter raises nothing itself; the window learns of the change only through what the
        // context raises for ConfigNeedsSaving.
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
        // Raising the change also re-checks WriteFirmwareCommand, which is only available while an
        // entry is selected.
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

    /// <summary>
    /// The port boxes show live status while an application is connected, except during an
    /// upgrade, which disconnects and reconnects the device.
    /// </summary>
    public bool PortStatusLive => ApplicationConnected && !_upgrading;

    /// <summary>
    /// Polls UIContext; the port boxes then follow PortStatusLive.
    /// </summary>
    public void CheckForConnection()
    {
        _context.CheckForConnection();
        // PortStatusLive is computed, not stored, so it has to be raised by hand after each poll
        // for the port boxes to follow it.
        OnPropertyChanged(nameof(PortStatusLive));
    }

    public void ResetSettings() => _context.ResetConfigToDefault();

    public void ToggleFirmwareFilterOverride()
    {
        _firmwareFilterOverride = !_firmwareFilterOverride;
        // FirmwareEntries builds a new list with ToList on each read, so raising it makes the
        // bindings apply the changed filter.
        OnPropertyChanged(nameof(FirmwareEntries));
    }

    public async Task CheckForUpdates()
    {
        // The using statement disposes the manager when the method returns, whether after the
        // check or after an install.
        using var updateManager = new UpdateManager(UpdateSiteUrl, ProductName);
        var progress = new Progress<int>(percentage => ProgressPercentage = percentage);
        var updateInfo = await updateManager.CheckForUpdate(progress);
        // Missing update info and an empty release list both lead to the "latest version" message;
        // only the first release to apply is offered.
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
        // A network connection reads the configuration on a worker thread, and bindings are
        // raised on the UI thread.
        _dispatcher.Invoke(() => OnPropertyChanged(e.PropertyName));
    }

    /// <summary>
    /// Description and pattern alternate between the | signs, and the first pair is the one the
    /// dialog selects at first.
    /// </summary>
    private const string SettingsFileFilter = "nHub settings (*.json)|*.json|All files (*.*)|*.*";

    private void LoadSettings()
    {
        var dialog = new OpenFileDialog { Filter = SettingsFileFilter };
        // ShowDialog returns a nullable bool, so comparing it with true treats Cancel and a null
        // result alike.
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
        // The whole report is generated before File.Create runs, so if generation fails, no file
        // is created.
        var report = new PdfReport();
        report.GenerateReport(_context.Configuration);
        using var stream = File.Create(dialog.FileName);
        report.SaveReport(stream);
    }

    /// <summary>
    /// Port status polling stops for the upgrade, which disconnects and reconnects the device.
    /// </summary>
    private async Task RunUpgrade(Func<FirmwareEntry, Progress<ProgressReport>?, Task> upgrade, FirmwareEntry? entry)
    {
        // The property pattern rejects both a null entry and an entry whose IsValid is false.
        if (entry is not { IsValid: true })
        {
            MessageBox.Show("This firmware is not available.");
            return;
        }
        _upgrading = true;
        // This is raised before the await, so the port boxes stop reading status before the
        // upgrade disconnects the device.
        OnPropertyChanged(nameof(PortStatusLive));
        try
        {
            // Progress captures the UI SynchronizationContext when it is created here, so reports
            // from the upgrade set ProgressPercentage and StatusText on the UI thread.
            await upgrade(entry, new Progress<ProgressReport>(report =>
            {
                ProgressPercentage = report.Percentage;
                StatusText = report.Text;
            }));
        }
        // An unsigned image or one without a build for this product is refused with a message.
        catch (Exception e) when (e is InvalidOperationException or ArgumentException)
        {
            // Other exception types pass on to the command after the finally block has run.
            MessageBox.Show(e.Message);
        }
        finally
        {
            // PortStatusLive is not raised here; it is read again on the next raise, such as the
            // one in CheckForConnection.
            _upgrading = false;
        }
    }

    private async Task RunSelfTest()
    {
        SelfTestResults = "";
        // Each reported line is appended with a newline, and each append raises SelfTestResults,
        // so the text grows while the tests run.
        var progress = new Progress<string>(line => SelfTestResults += line + Environment.NewLine);
        var passed = await new SelfTester(_context.ConnectionManager).RunTests(progress, CancellationToken.None);
        StatusText = passed ? "Self test passed" : "Self test FAILED";
    }

    /// <summary>
    /// Records for 30 seconds, shows the result and offers to save it; Cancel Snapshot stops it.
    /// </summary>
    private async Task TakeSnapshot()
    {
        // Each snapshot gets a new source, so a cancel from an earlier snapshot does not stop this
        // one.
        _snapshotCancellation = new CancellationTokenSource();
        var snapshot = await _context.CollectSnapshot(_snapshotCancellation.Token, new Progress<int>(percentage => ProgressPercentage = percentage));
        // If CollectSnapshot returns after a cancel, its text is still shown, but no save is
        // offered.
        SelfTestResults = snapshot;
        if (_snapshotCancellation.IsCancellationRequested)
            return;
        var dialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt", DefaultExt = "txt" };
        if (dialog.ShowDialog() == true)
            File.WriteAllText(dialog.FileName, snapshot);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // Every change re-checks the availability of every command, including changes forwarded
        // from the context through the dispatcher.
        DelegateCommand.UpdateCommands(this);
    }
}
