/*
 * Shows a live trace of one hub port: the window code-behind forwards clicks, double-clicks and
 * sorting to a TraceWindowViewModel taken from its DataContext. The view model subscribes to the
 * port's trace stream and marshals records onto the constructing thread's synchronization context.
 * It sends each record into three places: a capped list of raw lines, a per-message summary table
 * and an AIS decoder. The summary table and device list are rebuilt at most about once a second.
 * Setters that change what the table should show move that deadline to now, so the rebuild happens
 * when the next record arrives. The view model also adds, removes and configures port simulations,
 * sends terminal text and requests NMEA 2000 device information.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using nHubLib;
using nHubLib.Trace;
using nHubLib.NMEA2000;
using nHubLib.NMEA2000.Generation;
using nHubLib.GearSimulation;
using nHubLib.Utilities;
using HubSet.Simulation;

namespace HubSet
{
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    public partial class TraceWindow
    {
        public TraceWindow() => InitializeComponent();

        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only growth in content scrolls, so each new line keeps the view at the bottom, even
            // if the user had scrolled up. A user's own scrolling leaves the extent unchanged and
            // does not jump.
            if (e.ExtentHeightChange > 0)
            {
                ((ScrollViewer)e.OriginalSource).ScrollToEnd();
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e) => ViewModel.CopyTraceToClipboard();

        /// <summary>
        /// The cast throws if the DataContext is some other type, and each handler fails if it is
        /// null, so a TraceWindowViewModel must be assigned before any button is used.
        /// </summary>
        private TraceWindowViewModel ViewModel => (TraceWindowViewModel)DataContext;

        private void SaveButton_Click(object sender, RoutedEventArgs e) => ViewModel.SaveTraceToFile();

        private void ClearButton_Click(object sender, RoutedEventArgs e) => ViewModel.ClearTrace();

        private void N2KMessageColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Padding is the filler header to the right of the last column. Clicks there are
            // ignored.
            if (e.OriginalSource is GridViewColumnHeader { Role: not GridViewColumnHeaderRole.Padding } header)
            {
                // A column whose header is not a string sorts under the empty string, which still
                // acts as its own sort key for toggling.
                string? sortBy = (header.Column.Header as string) ?? "";
                ViewModel.SortN2kMessages(sortBy);
            }
        }

        /// <summary>
        /// Because this is async void, an exception thrown after the first await surfaces on the
        /// dispatcher rather than being returned to a caller.
        /// </summary>
        private async void RequestDeviceInfo_Click(object sender, RoutedEventArgs e) => await ViewModel.RequestDeviceInfo();

        private void SentenceList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            ViewModel.SentenceDoubleClicked(SentenceList.SelectedItem as NmeaMessageRecord);

        private void AisTargetList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            ViewModel.AisTargetDoubleClicked(AisTargetList.SelectedItem as AisTarget);

        /// <summary>
        /// The window is passed as the owner of the simulation configuration form.
        /// </summary>
        private void SimulationList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) =>
            ViewModel.SimulationDoubleClicked(this, SimulationList.SelectedItem as SimulationEntry);

        // SelectedDevice raises no change notice, so the label box is re-read when the selection
        // moves.
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
            DeviceLabelCombo.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty)?.UpdateTarget();
    }

    /// <summary>
    /// All methods that touch the observable collections run on the UI thread, because the trace
    /// subscription is observed on the constructor's synchronization context.
    /// </summary>
    internal sealed class TraceWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ObservableCollection<string> _traceStrings = new();
        private readonly ObservableCollection<NmeaMessageRecord> _sentenceRecords = new();
        /// <summary>
        /// Holds every received message, filtered or not. The summary table is rebuilt from it, so
        /// changing the filter re-selects from the full history.
        /// </summary>
        private readonly NmeaCollection _messages = new();
        /// <summary>
        /// Starting at the current time makes the first record trigger a table rebuild.
        /// </summary>
        private DateTime _nextLoadCalculationAt = DateTime.UtcNow;
        private readonly UIContext _uiContext;
        private readonly PortIndex _portIndex;
        private readonly int _baudRate;
        private readonly IDisposable _traceSubscription;
        private readonly AisDecoder _aisDecoder = new();
        private readonly NmeaAddressTable _addressTable = new();
        /// <summary>
        /// While paused, records are dropped, not buffered, so nothing received during the pause
        /// reaches any view.
        /// </summary>
        private bool _traceIsPaused;
        private int _lineCount;
        private readonly SimulatorLibrary _simulatorLibrary;

        private SimulatorLibraryEntry _potentialNewSimulation;
        private MessageFilter _messageFilter = new(null);

        private int _selectedSimulationIndex;
        private string? _currentMessageSortHeader;
        private System.ComponentModel.ListSortDirection _currentMessageSortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Null until the first header click, which leaves the summary rows in the order the
        /// collection yields them.
        /// </summary>
        private System.Collections.Generic.IComparer<INmeaMessage>? _messageComparer;
        private string? _messageFilterText;

        public DelegateCommand AddSimulationCommand { get; private set; }
        public DelegateCommand DeleteSimulationCommand { get; private set; }
        public DelegateCommand TerminalSendCommand { get; private set; }
        public string? TerminalText { get; set; }
        public bool TerminalAppendCR { get; set; } = true;
        public bool TerminalAppendLF { get; set; } = true;

        /// <summary>
        /// These plain strings are meant for binding to Visibility. The N2K tab and the serial tabs
        /// are mutually exclusive, and the AIS tab follows the serial tab.
        /// </summary>
        public string N2KTabVisibility => PortUtilities.IsNmea2000(_portIndex) ? "Visible" : "Collapsed";
        public string SerialTabVisibility => PortUtilities.IsNmea2000(_portIndex) ? "Collapsed" : "Visible";
        public string AisTabVisibility => SerialTabVisibility;

        public bool ExpandN2KMessages { get; set; }

        /// <summary>
        /// "-" is always offered first, ahead of the configured labels.
        /// </summary>
        public IEnumerable<string> N2KDeviceSelectionOptions =>
            new[] { "-" }.Concat(_uiContext.Configuration.Nmea2000.DeviceLabels);

        public TraceWindowViewModel(UIContext uiContext, PortIndex portIndex, int baudRate)
        {
            _uiContext = uiContext;
            _portIndex = portIndex;
            _baudRate = baudRate;

            _simulatorLibrary = new SimulatorLibrary();
            // First() throws if the library has no entries. The add command stays disabled while
            // the chosen entry's class is NullSimulator.
            PotentialNewSimulation = _simulatorLibrary.Simulators.First();
            AddSimulationCommand = new DelegateCommand(AddNewSimulation, () => PotentialNewSimulation.SimulatorClassType != typeof(NullSimulator));
            // -1 is the list's no-selection value, which disables deletion.
            DeleteSimulationCommand = new DelegateCommand(DeleteSelectedSimulation, () => SelectedSimulationIndex != -1);
            TerminalSendCommand = new DelegateCommand(TerminalSend);

            var device = new nHubDevice(_uiContext.ConnectionManager);
            // SynchronizationContext.Current must be non-null here, so the view model has to be
            // built on the UI thread. Otherwise ObserveOn rejects it and no record reaches
            // NewTrace.
            _traceSubscription = device.ListenToTrace(portIndex)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(NewTrace);
        }

        private void TerminalSend()
        {
            // A null TerminalText yields an empty builder. For example, "AT" with both flags set
            // becomes "AT\r\n", which is four bytes. Characters outside ASCII are encoded as '?'.
            var txText = new StringBuilder(TerminalText);
            if (TerminalAppendCR) txText.Append('\r');
            if (TerminalAppendLF) txText.Append('\n');
            var bytesToTransmit = Encoding.ASCII.GetBytes(txText.ToString());
            new nHubDevice(_uiContext.ConnectionManager).TransmitData(_portIndex, bytesToTransmit);
        }

        private void NewTrace(ITraceRecord record)
        {
            // Each record goes through the same filter object for the raw list and the summary
            // rebuild, while the AIS decoder sees it regardless of the filter.
            if (!_traceIsPaused)
            {
                AddTraceToRawStrings(record);
                AddTraceToSentenceCollection(record);
                ProcessAisSentence(record);
            }
        }

        private void ProcessAisSentence(ITraceRecord record)
        {
            // Only NMEA 0183 sentences reach the AIS decoder. NMEA 2000 records stop here.
            if (record.AsMessage is not NmeaSentence sentence) return;
            if (_aisDecoder.ProcessReceivedSentence(sentence) == AisDecoderResult.ProcessedMessage)
            {
                // Raising the notice makes the view re-read AISTargets, which decodes and sorts
                // the full target list again on every processed AIS message.
                OnPropertyChanged(nameof(AISTargets));
            }
        }

        private void AddTraceToSentenceCollection(ITraceRecord record)
        {
            _messages.Add(record.AsMessage);

            if (DateTime.UtcNow >= _nextLoadCalculationAt)
            {
                // The next deadline is measured from now, so a steady stream rebuilds about once
                // per second. A quiet port rebuilds only when a record finally arrives.
                _nextLoadCalculationAt = DateTime.UtcNow.AddSeconds(1);
                _messages.UpdateLoadCalculations(DateTime.UtcNow, _baudRate);
                // The whole list is cleared and refilled. The filter is tested against each
                // record's latest message only, so a row can vanish or appear as its newest
                // message changes.
                _sentenceRecords.Clear();
                foreach (var msg in SortMessages(_messages.SentenceRecords.Where(msg => _messageFilter.MessagePassesFilter(msg.LatestMessage))))
                {
                    _sentenceRecords.Add(msg);
                }
                // The device list is re-announced only with a rebuild, so devices added to the
                // address table below appear on the next rebuild, not immediately.
                OnPropertyChanged(nameof(N2KDevices));
            }

            if (record.AsMessage is DisplayableNmea2000Message message)
            {
                _addressTable.Add(message.Message, _uiContext.Configuration.Nmea2000);
            }
        }

        private IEnumerable<NmeaMessageRecord> SortMessages(IEnumerable<NmeaMessageRecord> messages)
        {
            // OrderBy is a stable sort, so rows the comparer treats as equal keep their previous
            // relative order.
            return _messageComparer != null ? messages.OrderBy(m => m.LatestMessage, _messageComparer) : messages;
        }

        private void AddTraceToRawStrings(ITraceRecord record)
        {
            // The setting is read per record, so toggling it changes only lines that arrive
            // afterwards. Existing lines keep their format.
            var line = ExpandN2KMessages ? record.AsExpandedString : record.AsPrintableString;
            if (_messageFilter.MessagePassesFilter(record.AsMessage))
            {
                _traceStrings.Add(line);
                // At 10,001 lines the 100 oldest are removed, leaving 9,901. Each RemoveAt raises
                // its own collection change.
                if (_traceStrings.Count > 10000)
                {
                    for (var i = 0; i < 100; ++i)
                        _traceStrings.RemoveAt(0);
                }
                LineCount = _traceStrings.Count;
            }
        }

        public ObservableCollection<string> TraceStrings => _traceStrings;
        public IEnumerable<NmeaMessageRecord> Sentences => _sentenceRecords;
        public IEnumerable<NmeaDeviceInfo> N2KDevices => _addressTable.Devices;
        public NmeaDeviceInfo? SelectedDevice { get; set; }

        public string? SelectedDeviceLabel
        {
            // With no selected device, the label box shows an empty string, and assignments are
            // ignored by the setter.
            get => SelectedDevice?.DeviceLabel ?? "";
            set
            {
                if (SelectedDevice is null) return;
                SelectedDevice.DeviceLabel = value;
                // The label is stored against the device's ISO name, and the configuration is
                // flagged for saving rather than written here.
                _uiContext.Configuration.Nmea2000.AssignDeviceToLabel(SelectedDevice.IsoName, value);
                _uiContext.ConfigNeedsSaving = true;
                UpdateMessageViewImmediately();
            }
        }

        public string? MessageFilter
        {
            get => _messageFilterText;
            set
            {
                // Re-entering the same text does nothing. A new filter affects only raw lines
                // added later, while the summary table is re-filtered from all stored messages on
                // the next rebuild.
                if (value == _messageFilterText) return;
                _messageFilterText = value;
                _messageFilter = new MessageFilter(_messageFilterText);
                OnPropertyChanged(nameof(MessageFilter));
                UpdateMessageViewImmediately();
            }
        }

        public bool TraceIsPaused
        {
            get => _traceIsPaused;
            set
            {
                if (value.Equals(_traceIsPaused)) return;
                _traceIsPaused = value;
                OnPropertyChanged(nameof(TraceIsPaused));
            }
        }

        public int LineCount
        {
            get => _lineCount;
            set
            {
                if (value == _lineCount) return;
                _lineCount = value;
                OnPropertyChanged(nameof(LineCount));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Disposing only ends the trace subscription. Simulations added through this window stay
        /// active in the shared setup.
        /// </summary>
        public void Dispose() => _traceSubscription.Dispose();

        public void CopyTraceToClipboard()
        {
            Clipboard.SetText(GetTraceAsText());
        }

        public void SaveTraceToFile()
        {
            // ShowDialog returns a nullable bool, and only an explicit true writes the file. Write
            // errors are not caught here.
            FileDialog dlg = new SaveFileDialog { DefaultExt = "txt" };
            if (dlg.ShowDialog() == true)
            {
                System.IO.File.WriteAllText(dlg.FileName, GetTraceAsText());
            }
        }

        private string GetTraceAsText()
        {
            var sb = new StringBuilder();
            sb.AppendLine("nHub Port Trace - Port " + PortUtilities.GetPortName(_portIndex));
            // The timestamp uses local time, while the load-calculation deadlines use UTC.
            sb.AppendLine("Saved at " + DateTime.Now);
            foreach(var line in _traceStrings)
                sb.AppendLine(line);
            return sb.ToString();
        }

        public void ClearTrace()
        {
            _traceStrings.Clear();
            // Clearing the stored messages also resets the summary. The forced rebuild then starts
            // from an empty history on the next record.
            _messages.Clear();
            _sentenceRecords.Clear();
            LineCount = 0;
            UpdateMessageViewImmediately();
        }

        public void SentenceDoubleClicked(NmeaMessageRecord? sentenceRecord)
        {
            if (sentenceRecord?.LatestMessage is not NmeaSentence sentence) return;

            // EndsWith ignores the talker prefix, so "GPRMC" and "GNRMC" both match. The number is
            // the latitude offset handed to GpsPosition for that sentence layout.
            if (sentence.MessageType.EndsWith("RMC"))
                LaunchGoogleMapsFromNmea(sentence, 3);
            else if (sentence.MessageType.EndsWith("GLL"))
                LaunchGoogleMapsFromNmea(sentence, 1);
            else if (sentence.MessageType.EndsWith("GGA"))
                LaunchGoogleMapsFromNmea(sentence, 2);
            else if (sentence.MessageType == "PAMXTGT" || sentence.MessageType == "PVFCTGT")
                LaunchGoogleMapsFromNmea(sentence, 1);
        }

        private static void LaunchGoogleMapsFromNmea(NmeaSentence sentence, int latitudeOffset)
        {
            // Any failure, whether parsing a sentence without a position or launching the browser,
            // is swallowed, so the double-click simply does nothing.
            try
            {
                var position = new GpsPosition(sentence, latitudeOffset);
                position.LaunchGoogleMaps();
            }
            catch
            {
            }
        }

        public IEnumerable<SimulatorLibraryEntry> SimulationLibrary => _simulatorLibrary.Simulators;

        public SimulatorLibraryEntry PotentialNewSimulation
        {
            get => _potentialNewSimulation;
            // Re-evaluates the commands' enabled state, so the add button follows the chosen
            // simulator type.
            set { _potentialNewSimulation = value; DelegateCommand.UpdateCommands(this); }
        }

        public int SelectedSimulationIndex
        {
            get => _selectedSimulationIndex;
            set { _selectedSimulationIndex = value; DelegateCommand.UpdateCommands(this); }
        }

        private void ActivateNewSimulator()
        {

        }

        private void AddNewSimulation()
        {
            // The simulator is registered for this port first, then the whole setup is activated
            // on the connection manager so it takes effect.
            _uiContext.SimulationSetup.AddSimulator(_portIndex, PotentialNewSimulation.CreateSimulator());
            OnPropertyChanged(nameof(ActiveSimulations));
            DelegateCommand.UpdateCommands(this);
            _uiContext.SimulationSetup.Activate(_uiContext.ConnectionManager);
        }

        private void DeleteSelectedSimulation()
        {
            // A failed removal, such as one with no valid index, changes nothing and skips
            // re-activation.
            if (_uiContext.SimulationSetup.TryRemoveSimulationOnPort(_portIndex, SelectedSimulationIndex))
            {
                OnPropertyChanged(nameof(ActiveSimulations));
                DelegateCommand.UpdateCommands(this);
                _uiContext.SimulationSetup.Activate(_uiContext.ConnectionManager);
            }
        }

        public IEnumerable<SimulationEntry> ActiveSimulations => _uiContext.SimulationSetup.SimulatorsOnPort(_portIndex);

        /// <summary>
        /// Recomputed on every read and ordered by MMSI, so the list order is stable as targets
        /// update.
        /// </summary>
        public IEnumerable<AisTarget> AISTargets => _aisDecoder.GetTargets().OrderBy(tgt => tgt.MMSI);

        public void SimulationDoubleClicked(Window owner, SimulationEntry? simulator)
        {
            // The setup is re-activated only when the configuration form reports a change.
            if (simulator != null && SimulationConfigurationFormHelp.OpenConfigurationForm(owner, simulator))
            {
                _uiContext.SimulationSetup.Activate(_uiContext.ConnectionManager);
                OnPropertyChanged(nameof(ActiveSimulations));
            }
        }

        public void AisTargetDoubleClicked(AisTarget? aisTarget)
        {
            if (aisTarget is null) return;
            try
            {
                // UseShellExecute is needed for a URL to open in the default browser. Any launch
                // failure is swallowed.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo($"http://www.marinetraffic.com/ais/details/ships/{aisTarget.MMSI}") { UseShellExecute = true });
            }
            catch
            {
            }
        }

        public void SortN2kMessages(string sortBy)
        {
            // A new header starts ascending, and clicking the same header again flips direction.
            // For example, clicking "PGN" sorts ascending, clicking it again sorts descending, and
            // then clicking "Source" sorts ascending.
            if (sortBy != _currentMessageSortHeader)
            {
                _currentMessageSortDirection = ListSortDirection.Ascending;
                _currentMessageSortHeader = sortBy;
            }
            else
            {
                _currentMessageSortDirection = _currentMessageSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            // A fresh comparer is built for each click and takes effect at the forced rebuild.
            _messageComparer = new N2KMessageComparer(_currentMessageSortHeader, _currentMessageSortDirection);
            UpdateMessageViewImmediately();
        }

        private void UpdateMessageViewImmediately()
        {
            // Nothing redraws here. Moving the deadline to now makes the next incoming record
            // trigger the rebuild, so on a silent port the view waits.
            _nextLoadCalculationAt = DateTime.UtcNow;
        }

        public async Task RequestDeviceInfo()
        {
            var device = new nHubDevice(_uiContext.ConnectionManager);
            // A broadcast request goes out first, and the one-second wait lets replies fill the
            // address table. Then each known device is asked individually, 50 ms apart. All
            // requests go to Nmea2000Out whatever port this window shows.
            device.TransmitData(PortIndex.Nmea2000Out, N2K.MakePgnRequest(254, 255, Pgn.ISOAddressClaim));
            await Task.Delay(1000);

            // Only devices already in the address table when the broadcast wait ends are queried,
            // including those that answered it.
            foreach (var deviceInfo in _addressTable.Devices)
            {
                device.TransmitData(PortIndex.Nmea2000Out, N2K.MakePgnRequest(254, deviceInfo.Address, Pgn.ProductInformation));
                await Task.Delay(50);
            }
        }
    }
}
