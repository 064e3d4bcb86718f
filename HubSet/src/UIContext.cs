/*
 * Holds the application's shared device session. It finds an nHub through the current device
 * finder (USB, NFC or a network address), reads the hub's configuration, production data and
 * system info, and exposes them to the UI with change notifications. Edits to the in-memory
 * SystemConfiguration set ConfigNeedsSaving until the configuration is written to the device or to
 * a file. Firmware, bootloader and display upgrades disconnect, reconnect in the required mode and
 * run the transfer on a worker task; while they run, _upgradeBusy stops CheckForConnection. Most
 * device operations first call EnsureConnectedToApplication or EnsureConnectedToBootloader, which
 * show a message and return false when the device can't be reached or switched.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using nHubLib;
using nHubLib.Configuration;
using nHubLib.DeviceComms;
using nHubLib.EthernetComms;
using nHubLib.Firmware;
using nHubLib.GearSimulation;
using nHubLib.NFC;
using nHubLib.USBComms;
using nHubLib.Utilities;
using nHubLibUI.Firmware;

namespace HubSet;

public sealed class UIContext : nHubLib.Utilities.IContext, INotifyPropertyChanged
{
    /// <summary>
    /// This is the shared instance, but the constructor is also public, so any other instance would
    /// hold its own connection manager and finder.
    /// </summary>
    public static UIContext Instance { get; } = new UIContext();
    /// <summary>
    /// This is rebuilt from the connection manager on each Disconnect and DisconnectNetwork, and
    /// replaced by a network or USB finder during ConnectToNetworkDevice; FindDevice always uses
    /// whichever finder is current.
    /// </summary>
    private IDeviceFinder _deviceFinder;
    private readonly ConnectionManager _connectionManager = new ConnectionManager();
    private readonly IFirmwareLibrary _firmwareLibrary = FirmwareLibraryFinder.FindLibrary();

    /// <summary>
    /// This is the device from the last successful find. CheckForConnection compares its
    /// ApplicationTag with the live one to notice that different firmware is running.
    /// </summary>
    private DeviceInformation _knownDeviceInformation = new DeviceInformation();
    private CancellationTokenSource? _networkCts;
    private bool _configNeedsSaving;
    private ConfigSource _configSource = ConfigSource.Device;
    /// <summary>
    /// This is true for the whole of each upgrade. While it is set, CheckForConnection returns at
    /// once and ReadConfigurationFromDevice raises no change notification.
    /// </summary>
    private volatile bool _upgradeBusy;

    public SimulationSetup SimulationSetup { get; set; } = new SimulationSetup();

    public UIContext()
    {
        _deviceFinder = _connectionManager.BuildDeviceFinder();
    }

    public bool ConfigNeedsSaving
    {
        get => _configNeedsSaving;
        set
        {
            // Setting the same value again returns early and raises no notification.
            if (value.Equals(_configNeedsSaving))
                return;
            _configNeedsSaving = value;
            OnPropertyChanged();
        }
    }

    public SystemConfiguration Configuration => _sysConfig;
    private SystemConfiguration _sysConfig = new SystemConfiguration();
    /// <summary>
    /// This is filled only by ReadConfigurationFromDevice; for non-Mini products, MacAddressString
    /// and ProductionTime read its macOffset and timeStamp.
    /// </summary>
    private ProductionInfo ProductionInfo { get; set; }
    private string MacAddressString
    {
        get
        {
            // For Mini products the MAC comes from NFC product info when present, with a
            // 12-character string split into colon-separated pairs (AABBCCDDEEFF becomes
            // AA:BB:CC:DD:EE:FF); otherwise it comes from SystemInfo, formatted as two-digit hex
            // bytes.
            if (ProductType == ProductType.nHubMini)
            {
                return DeviceInformation.NfcProductInfo is { } nfcInfo
                    ? nfcInfo.MacAddress.Length == 12
                        ? string.Join(":", Enumerable.Range(0, 6).Select(i => nfcInfo.MacAddress.Substring(i * 2, 2)))
                        : nfcInfo.MacAddress
                    : string.Join(":", SystemInfo.MacAddress.GetAddressBytes().Select(bt => bt.ToString("X2")));
            }
            // macOffset 0x0123 gives "00:50:C2:A1:5B:23". The 90 is decimal and is
            // added to the high byte before hex formatting, so a high byte of 0 prints as 5A.
            return $"00:50:C2:A1:{90 + (ProductionInfo.macOffset >> 8):X2}:{ProductionInfo.macOffset & 0xff:X2}";
        }
    }
    /// <summary>
    /// timeStamp counts seconds from the Unix epoch; HardwareInfo prints the result as yy-MM-dd.
    /// </summary>
    private DateTime ProductionTime => DateTime.UnixEpoch.AddSeconds(ProductionInfo.timeStamp);

    public bool DeviceFound => DeviceInformation.IsConnected;
    public ProductType ProductType => DeviceInformation.ProductType;
    public string ApplicationTag => DeviceInformation.ApplicationTag;
    public int BuildNumber => DeviceInformation.BuildNumber;
    public bool BootloaderRunning => DeviceInformation.IsBootloader;
    /// <summary>
    /// These device properties read live from the connection manager, not from
    /// _knownDeviceInformation.
    /// </summary>
    public DeviceInformation DeviceInformation => ConnectionManager.DeviceInformation;
    public IConnectionManager ConnectionManager => _connectionManager;

    /// <summary>
    /// Besides dropping the link, this builds a fresh finder for the next FindDevice and then
    /// notifies listeners.
    /// </summary>
    private void Disconnect()
    {
        _connectionManager.Disconnect();
        _deviceFinder = _connectionManager.BuildDeviceFinder();
        OnPropertyChanged("");
    }

    /// <summary>
    /// Returns true only when a device answered and, for an application image, its configuration
    /// was read; a bootloader device is accepted without reading any configuration.
    /// </summary>
    public bool FindDevice()
    {
        var deviceInfo = _deviceFinder.FindDevice();
        // This check comes after the search: an NFC finder that reports no reader clears the NFC
        // reader and disconnects, which also rebuilds the finder for the next attempt.
        if (_deviceFinder is NfcDeviceFinder { ReaderNotAvailable: true})
        {
            _connectionManager.NfcReader = null;
            Disconnect();
            return false;
        }
        if (deviceInfo.IsConnected)
        {
            _connectionManager.ConfigureForDevice(deviceInfo);
            _knownDeviceInformation = deviceInfo;
            if (DeviceInformation.IsApplication)
            {
                // A configuration that cannot be read leaves no device found, so the previous
                // device's configuration is never taken for this one's; the next check tries again.
                if (!ReadConfigurationFromDevice())
                {
                    _connectionManager.Disconnect();
                    return false;
                }
            }
            else
                _connectionManager.GetLink(); // Ensure link is still correct if just in bootloader
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Each attempt reads the configuration, then production info, then system info. Any exception
    /// moves on to the next attempt, up to three in all, and false is returned after the third
    /// failure. Fields assigned before a failing read keep the values just read.
    /// </summary>
    private bool ReadConfigurationFromDevice()
    {
        // Retry a few times as transient timeouts during device startup (without link) are possible
        for (var i = 0; i < 3; i++)
        {
            try
            {
                var device = new nHubDevice(_connectionManager);
                _sysConfig = device.ReadConfiguration();
                ProductionInfo = device.ReadProductionInfo();
                SystemInfo = device.GetSystemInfo();
                _configSource = ConfigSource.Device;
                // A stored configuration whose tag differs from the found device's tag is replaced
                // by a blank one and flagged as needing saving, so settings belonging to other
                // firmware are never edited.
                if (_sysConfig.ApplicationTag != _knownDeviceInformation.ApplicationTag)
                {
                    _sysConfig = new SystemConfiguration();
                    _configNeedsSaving = true;
                }
                else
                    _configNeedsSaving = false;
                // During an upgrade the notification is held back; the upgrade's closing
                // Disconnect notifies instead.
                if (!_upgradeBusy)
                    OnPropertyChanged("");
                return true;
            }
            catch (Exception)
            {
                // Retry
            }
        }
        return false;
    }
    
    private SystemInfo _systemInfo;
    public SystemInfo SystemInfo
    {
        // Until a device read sets it, each get builds a SystemInfo from the current
        // DeviceInformation.
        get => _systemInfo is null ? new SystemInfo(DeviceInformation) : _systemInfo;
        private set => _systemInfo = value;
    }

    /// <summary>
    /// A loaded file becomes the working configuration and is marked unsaved so it can be sent to
    /// the device. If LoadFromFile throws, the exception reaches the caller and the current state
    /// is left unchanged.
    /// </summary>
    public void ReadConfigurationFromFile(string filename)
    {
        _sysConfig = SystemConfiguration.LoadFromFile(filename);
        _configSource = ConfigSource.File;
        _configNeedsSaving = true;
        OnPropertyChanged("");
    }

    /// <summary>
    /// A device in application mode is asked to switch; a false result, after a message, means it
    /// did not come back in bootloader mode.
    /// </summary>
    private bool EnsureConnectedToBootloader()
    {
        if (!EnsureConnectedToDevice())
            return false;
        if (!DeviceInformation.IsBootloader && !SwitchToBootloader())
        {
            MessageBox.Show("nHub device is not in bootloader mode - restart nHub with USB cable connected");
            return false;
        }
        return true;
    }

    private bool EnsureConnectedToApplication()
    {
        if (!EnsureConnectedToDevice())
            return false;
        if (DeviceInformation.IsBootloader && !SwitchToApplication())
        {
            MessageBox.Show("nHub device is not in application mode - restart nHub without USB cable connected and then reconnect");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only one search is made when no device is known, and a failed search shows a message.
    /// </summary>
    private bool EnsureConnectedToDevice()
    {
        if (!DeviceFound)
            FindDevice();
        if (DeviceFound)
            return true;
        MessageBox.Show("Can't find nHub device");
        return false;
    }

    /// <summary>
    /// The message box is modal, so the two-second wait before the new search starts only once the
    /// user dismisses it. The result reflects whatever FindDevice then found.
    /// </summary>
    public bool SwitchToBootloader()
    {
        var dev = new nHubDevice(_connectionManager);
        dev.SwitchToBootloader();
        Disconnect();
        MessageBox.Show("Switching device into bootloader mode...");
        Thread.Sleep(2000);
        FindDevice();
        return BootloaderRunning;
    }


    /// <summary>
    /// This follows the same sequence as SwitchToBootloader but shows no message, and it returns
    /// true when the device found afterwards is not running the bootloader.
    /// </summary>
    public bool SwitchToApplication()
    {
        new nHubDevice(_connectionManager).SwitchToApplication();
        Disconnect();
        Thread.Sleep(2000);
        FindDevice();
        return !BootloaderRunning;
    }

    public void SendConfigToDevice()
    {
        if (_configSource == ConfigSource.NFC)
        {
            // We don't need to interact with the device if the config came from NFC, we just need to update the application tag
            _sysConfig.ApplicationTag = ApplicationTag;
            ConfigNeedsSaving = false;
            return;
        }
        // The configuration is written only when an application-mode device is reachable;
        // otherwise ConfigNeedsSaving stays set.
        if (EnsureConnectedToApplication())
        {
            var dev = new nHubDevice(_connectionManager);
            // Stamping the connected application's tag before writing means
            // ReadConfigurationFromDevice later keeps this configuration instead of replacing it
            // with a blank one.
            _sysConfig.ApplicationTag = ApplicationTag;
            dev.WriteConfiguration(_sysConfig);
            ConfigNeedsSaving = false;
        }
    }

    public void WriteCryptoKey(ReadOnlySpan<byte> key)
    {
        if (EnsureConnectedToApplication())
            new nHubDevice(_connectionManager).WriteCryptoKey(key);
    }

    public void ConfirmFirmwareUpdate()
    {
        if (EnsureConnectedToApplication())
        {
            new nHubDevice(_connectionManager).ConfirmFirmwareUpdate();
            // Re-reading afterwards refreshes the configuration, production info and system info
            // from the device.
            ReadConfigurationFromDevice();
        }
    }

    /// <summary>
    /// Over a network, a secondary image is sent and must later be confirmed, as the message
    /// explains. Other connections disconnect, reconnect in bootloader mode and upgrade the
    /// application directly. Only ApplicationException is caught and shown; any other exception
    /// propagates after the finally clears _upgradeBusy.
    /// </summary>
    public async Task WriteFirmwareAsync(FirmwareEntry entry, Progress<ProgressReport>? progress)
    {
        _upgradeBusy = true;
        try
        {
            if (_connectionManager.IsUdpConnection)
            {
                // Network upgrades are refused for builds below 87, as the message states.
                if (DeviceInformation.BuildNumber < 87)
                {
                    MessageBox.Show("Device must be running firmware version 87 or later to support network upgrades");
                    return;
                }
                try
                {
                    await Task.Run(() => new nHubDevice(_connectionManager).InstallSecondaryUpgradeImage(entry, false, progress, CancellationToken.None));
                    MessageBox.Show("Firmware upgrade transmitted - reconnect to device once it reboots, and then use the 'Confirm Upgrade' button to mark the upgrade as good");
                    DisconnectNetwork();
                }
                catch (ApplicationException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                // Disconnecting first makes EnsureConnectedToBootloader search afresh and learn
                // the device's current mode.
                Disconnect();
                if (!EnsureConnectedToBootloader())
                {
                    Disconnect();
                    return;
                }
                var device = new nHubDevice(_connectionManager);
                try
                {
                    await Task.Run(() => device.UpgradeApplicationAsync(entry, progress, CancellationToken.None));
                }
                catch (ApplicationException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            // The closing disconnect leaves the rebooted device to be found again by a later
            // search.
            Disconnect();
        }
        finally { _upgradeBusy = false; }
    }

    public async Task WriteBootloaderAsync(FirmwareEntry entry, Progress<ProgressReport>? progress)
    {
        _upgradeBusy = true;
        try
        {
            Disconnect();
            if (!EnsureConnectedToApplication())
            {
                Disconnect();
                return;
            }
            try
            {
                // On one worker task, the application configuration is read before the bootloader
                // upgrade and written back after it.
                await Task.Run(async () =>
                {
                    var device = new nHubDevice(_connectionManager);
                    var config = device.ReadConfiguration();
                    await device.UpgradeBootloaderAsync(entry, progress);
                    device.WriteConfiguration(config);
                });
            }
            catch (ApplicationException e)
            {
                MessageBox.Show(e.Message);
            }
            Disconnect();
        }
        finally { _upgradeBusy = false; }
    }

    public async Task WriteDisplayFirmwareAsync(FirmwareEntry entry, Progress<ProgressReport>? progress)
    {
        _upgradeBusy = true;
        try
        {
            Disconnect();
            if (!EnsureConnectedToApplication())
            {
                Disconnect();
                return;
            }
            try
            {
                await Task.Run(async () =>
                {
                    var device = new nHubDevice(_connectionManager);
                    // The display is upgraded through the hub's USB display interface while the
                    // hub stays in application mode.
                    var displayInterface = new UsbDisplayInterface(device);
                    await displayInterface.UpgradeFirmwareAsync(entry, progress);
                });
            }
            catch (ApplicationException e)
            {
                MessageBox.Show(e.Message);
            }
            Disconnect();
        }
        finally { _upgradeBusy = false; }
    }

    /// <summary>
    /// Flips one output bit on the input, then copies the resulting mask to every other input among
    /// the six starting at In1 that backs up this input or that this input backs up. For example,
    /// if In2's BackupForInput is In1, toggling an output on In1 gives In2 the same mask.
    /// </summary>
    public void ToggleOutputEnable(PortIndex input, PortIndex outputIndex)
    {
        var subConfig = _sysConfig.GetPortConfig(input);
        subConfig.OutputMask ^= PortUtilities.CreateOutputMask(outputIndex);
        // Update the output mask of direct outputs tied to this input
        for (int i = 0; i < 6; i++)
        {
            var portIndex = PortIndex.In1 + i;
            if (portIndex != input && 
                (_sysConfig.GetPortConfig(portIndex).BackupForInput == input ||
                 subConfig.BackupForInput == portIndex))
                _sysConfig.GetPortConfig(portIndex).OutputMask = subConfig.OutputMask;
        }

        ConfigNeedsSaving = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Returns NoRoute when the output's bit is clear in the input's mask; otherwise it returns
    /// BackupRoute or Route depending on whether the input is configured as a backup.
    /// </summary>
    public RouteType RouteIsActive(PortIndex inputIndex, PortIndex outputIndex)
    {
        var cfg = _sysConfig.GetPortConfig(inputIndex);
        var ret = cfg.IsBackup ? RouteType.BackupRoute : RouteType.Route;
        if ((cfg.OutputMask & PortUtilities.CreateOutputMask(outputIndex)) == 0)
            return RouteType.NoRoute;
        return ret;
    }

    public void SaveConfigurationToFile(string fileName)
    {
        // As in SendConfigToDevice, the connected application's tag is stamped before saving.
        _sysConfig.ApplicationTag = ApplicationTag;
        _sysConfig.SaveToFile(fileName);
        ConfigNeedsSaving = false;
    }

    /// <summary>
    /// The default comes from the firmware entry matching the connected tag. If that entry has
    /// several builders, a chooser dialog is shown; otherwise a single default is built after the
    /// user confirms. If no entry matches, a blank configuration is used with no prompt.
    /// </summary>
    public void ResetConfigToDefault()
    {
        var fw = Firmware.Entries.FirstOrDefault(fw => fw.Tag == ApplicationTag);
        if (fw != null)
        {
            if (fw.MultipleConfigBuilders)
            {
                var selectorForm = new DefaultConfigSelectorForm() { FirmwareImage = fw };
                if (selectorForm.ShowDialog() != true || selectorForm.SelectedItem == null)
                    return;

                _sysConfig = selectorForm.SelectedItem.Builder.Invoke(ApplicationTag);
            }
            else
            {
                // Answering No leaves the configuration and its save flag as they were.
                if (MessageBox.Show("Are you sure?", "Reset All Settings", MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
                    return;
                _sysConfig = fw.BuildDefaultConfig();
            }
        }
        else
        {
            _sysConfig = new SystemConfiguration();
        }

        ConfigNeedsSaving = true;
        OnPropertyChanged("");
    }

    /// <summary>
    /// Does nothing during an upgrade. With no device, it searches only if the finder allows
    /// automatic attempts. With a device whose live tag differs from the one found, it forgets that
    /// device and disconnects so that a later search finds it again.
    /// </summary>
    public void CheckForConnection()
    {
        if (_upgradeBusy) return;
        if (!DeviceFound)
        {
            if (_deviceFinder.AutomaticallyAttemptConnection && FindDevice())
                OnPropertyChanged("");
        }
        else if (_knownDeviceInformation.ApplicationTag != DeviceInformation.ApplicationTag)
        {
            _knownDeviceInformation = new DeviceInformation();
            Disconnect();
            OnPropertyChanged("");
        }
    }

    /// <summary>
    /// This is run after a port's settings change. A backup port takes its direct input's mask,
    /// which is the opposite direction from the propagation in ToggleOutputEnable.
    /// </summary>
    public void RunPostConfigurationFormChecks(PortIndex portIndex)
    {
        var config = _sysConfig.GetPortConfig(portIndex)!;
        // Copy output mask from direct port to back-up port
        if (config.IsBackup)
            config.OutputMask = _sysConfig.GetPortConfig(config.BackupForInput).OutputMask;
    }

    public string HardwareInfo
    {
        get
        {
            if (!DeviceFound)
                return "Hardware: Not connected";
            List<string> info = [$"Hardware: {ProductType}"];
            if (DeviceInformation.ProductType == ProductType.nHubMini)
            {
                // PcbRevision is shown in tenths, so 12 prints as 1.2. The IMEI comes from system
                // info, or from NFC product info when system info reports 0.
                info.Add($"HwVer: {SystemInfo.PcbRevision / 10.0f:f1}");
                var imeiString = "";
                if (SystemInfo.IMEI != 0)
                    imeiString = SystemInfo.IMEI.ToString();
                else if (DeviceInformation.NfcProductInfo != null)
                    imeiString = DeviceInformation.NfcProductInfo.IMEI;
                // A 15-character IMEI is grouped 4-4-4-3, so 123456789012345 becomes
                // 1234-5678-9012-345; other lengths print unchanged.
                if (imeiString.Length == 15)
                {
                    imeiString = imeiString.Insert(4, "-").Insert(9, "-").Insert(14, "-");
                }
                info.Add("IMEI: " + imeiString);
            }
            else
                info.Add($"DateCode: {ProductionTime:yy-MM-dd}");
            info.Add("MAC: " + MacAddressString);
            // Other products show the production date code instead. The parts are joined with a
            // comma and two spaces.
            return String.Join(",  ",info);
        }
    }

    /// <summary>
    /// Records 30 seconds of snapshot data. Cancelling through the token, or finding no reachable
    /// device, yields a text result instead of an exception.
    /// </summary>
    public async Task<string> CollectSnapshot(CancellationToken cancellation, IProgress<int>? progress)
    {
        try
        {
            if (EnsureConnectedToApplication())
            {
                var snap = new nHubLib.Reporting.SystemSnapshot(new nHubDevice(_connectionManager));
                return await snap.Record(TimeSpan.FromSeconds(30), cancellation, progress);
            }
            return "Not connected";
        }
        catch (OperationCanceledException)
        {
            return "Snapshot cancelled";
        }
    }

    /// <summary>
    /// These two calls go straight to the connection manager without the usual connection checks.
    /// </summary>
    public void RebootDevice() => new nHubDevice(_connectionManager).Reboot();

    public void PrintNow(PortIndex portIndex) => new nHubDevice(_connectionManager).TriggerPrint(portIndex);

    public bool ApplicationHasWindow
    {
        get
        {
            var fw = Firmware.Entries.FirstOrDefault(fw => fw.Tag == ApplicationTag);
            return fw != null && fw.HasApplicationWindow;
        }
    }

    public IFirmwareLibrary Firmware => _firmwareLibrary;

    public bool ConnectedViaUdp => _connectionManager.IsUdpConnection;

    /// <summary>
    /// A library that is itself a UI source answers alone, even with null. A combined library asks
    /// each member in order, and the first non-null window, owned by the main window, is returned.
    /// </summary>
    public Window? CreateApplicationWindow()
    {
        if (Firmware is IFirmwareUISource definition)
            return definition.CreateApplicationWindow(this, Application.Current.MainWindow);
        if (Firmware is CombinedFirmwareLibrary combined)
        {
            foreach (var library in combined.Libraries)
            {
                if (library is IFirmwareUISource libraryUISource)
                {
                    var win = libraryUISource.CreateApplicationWindow(this, Application.Current.MainWindow);
                    if (win is not null)
                        return win;
                }
            }
        }
        return null;
    }

    public async Task ConnectToNetworkDevice(string networkAddress)
    {
        // An address that does not parse returns without connecting or notifying.
        if (!IPAddress.TryParse(networkAddress, out var address)) return;
        _networkCts = new CancellationTokenSource();
        var cancellation = _networkCts.Token;
        await Task.Run(() =>
        {
            // The network finder is installed before the search, so a later FindDevice uses it; if
            // the reply shows no device connected, a USB finder takes its place.
            _deviceFinder = new NetworkDeviceFinder();
            var deviceInfo = NetworkDeviceFinder.FindDeviceInformation(address);
            // A DisconnectNetwork while the hub was being looked for cancels this connect.
            if (cancellation.IsCancellationRequested)
                return;
            if (deviceInfo.IsConnected)
            {
                _connectionManager.ConfigureForDevice(deviceInfo);
                _knownDeviceInformation = deviceInfo;
                if (!ReadConfigurationFromDevice())
                    _connectionManager.Disconnect();
            }
            else
            {
                _deviceFinder = new UsbDeviceFinder();
            }
        });
        OnPropertyChanged("");
    }

    /// <summary>
    /// Cancels a network connect still in progress, drops the link, forgets the known device and
    /// rebuilds the finder so that the next search starts fresh.
    /// </summary>
    public void DisconnectNetwork()
    {
        _networkCts?.Cancel();
        _connectionManager.Disconnect();
        _knownDeviceInformation = new DeviceInformation();
        _deviceFinder = _connectionManager.BuildDeviceFinder();
        OnPropertyChanged("");
    }
}
