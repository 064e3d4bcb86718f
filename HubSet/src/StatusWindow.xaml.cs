using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using nHubLib;
using static HubSet.USBHubUI;

namespace HubSet
{
    /// <summary>
    ///     Code-behind class for StatusWindow.
    ///     The StatusWindow is displayed by USBHubUI when the user selects "Show Statistics" from a port's
    ///     context menu.  Port status information is normally displayed in the port's tooltip.  However,
    ///     this window displays additional, low-level, information.  It also allows the counters to be
    ///     cleared.
    /// </summary>
    public partial class StatusWindow : Window
    {
        private readonly nHubDevice _device;
        private readonly IDisposable? _statusSubscription;
        private PortIndex[] _columnIndices = [];
        private FieldInfo[] _rowFields = [];
        public StatusWindow()
        {
            InitializeComponent();
            CreateGrid();
        }

        public StatusWindow(UIContext context)
        {
            InitializeComponent();

            _device = new nHubDevice(context.ConnectionManager);
            // Captures the context of the constructing thread, so this constructor must run on the
            // UI thread; updates then reach the grid there.
            _statusSubscription = _device.PortStatusObservable
                                         .ObserveOn(SynchronizationContext.Current!)
                                         .Subscribe(ShowNewStatus);
            CreateGrid();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Disposing before the window closes ensures no status is delivered after the window
            // is gone.
            _statusSubscription?.Dispose();
            base.OnClosing(e);
        }

        private void ShowNewStatus(IReadOnlyDictionary<PortIndex, PortStatus> status)
        {
            // The rows are rebuilt on every update, so each table reflects only the latest status.
            MainGrid.Items.Clear();

            foreach (var field in _rowFields)
            {
                var row = new GridRow
                        {
                            Title = field.Name,
                            Values = _columnIndices.Select(port => Convert.ToInt32(field.GetValue(status[port])))
                                                   .ToArray()
                        };
                MainGrid.Items.Add(row);
            }
        }

        private void CreateGrid()
        {
            BuildStructure();

            var grid = MainGrid;
            var columnIndex = 0;
            // The grid needs the same number of columns as there are ports.
            foreach (var port in _columnIndices)
                grid.Columns.Add(new DataGridTextColumn
                                 {
                                     Header = PortUtilities.GetPortName(port),
                                     Binding = new Binding($"Values[{columnIndex++}]")
                                 });
        }

        private void BuildStructure()
        {
            // Firmware 120 and later reports the ports itself, so only physically present ports
            // become columns. Older firmware, or no device (the parameterless constructor), uses
            // the fixed list below.
            if (_device?.GetSystemInfo().FirmwareVersion >= 120)
            {
                _columnIndices = _device.GetAllPortStatus()
                                        .Where(status => status.Value.physicallyPresent)
                                        .Select(status => status.Key)
                                        .ToArray();
                BuildRowFields(true);
                return;
            }

            _columnIndices = [
                PortIndex.In1, PortIndex.In2, PortIndex.In3,
                PortIndex.In4, PortIndex.In5, PortIndex.In6,
                PortIndex.Out1, PortIndex.Out2, PortIndex.Out3,
                PortIndex.Out4, PortIndex.Out5, PortIndex.Out6,
                PortIndex.Nmea2000In, PortIndex.Nmea2000Out,
                PortIndex.EthernetIn, PortIndex.EthernetOut
            ];
            BuildRowFields(false);
        }

        private void BuildRowFields(bool build120Plus)
        {
            // Each public PortStatus field becomes a row, except physicallyPresent, which only
            // selects columns. actualBaudRate is shown only for firmware 120 and later.
            _rowFields = typeof(PortStatus).GetFields()
                                           .Where(f => f.Name != "physicallyPresent" &&
                                                       (build120Plus || f.Name != "actualBaudRate"))
                                           .ToArray();
        }

        private void ClearCountersButton_Click(object sender, RoutedEventArgs e) =>
            _device.ClearStatusCounters();
    }
}
