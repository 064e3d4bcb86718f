/*
 * Tile showing one hub port: its name, label, baud rate and load percentage, with a highlight when
 * it is selected. The PortIndex constructor hides the configure button for NMEA 2000 ports and for
 * NMEA ports whose firmware capabilities do not allow configuration. UpdateConfig sets the name,
 * label, speed text and background from a port configuration. UpdateStatus sets the load figures
 * and the measured baud rate from live status. Clicks on the border, configure button and trace
 * button raise events that carry the port index and whether Ctrl was held.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using nHubLib;
using nHubLib.Configuration;

namespace HubSet
{
    public sealed partial class SinglePortBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The parameterless constructor leaves this at its default value, so the update methods
        /// and click events then act on that default port.
        /// </summary>
        private readonly PortIndex _index;

        public SinglePortBox()
        {
            InitializeComponent();
            LoadPercentageString = "100%";
            LoadPercentage = 50;
            PortName = "PORT NAME";
            PortLabel = "PORT LABEL";
        }

        public SinglePortBox(PortIndex index)
        {
            _index = index;
            InitializeComponent();
            // Both texts start as the index's ToString() until UpdateConfig replaces them.
            PortLabel = PortName = index.ToString();

            var capabilities = UIContext.Instance.Firmware.GetCapabilities();
            // NMEA ports are locked only when the firmware reports that their configuration is not
            // allowed.
            var disableNmeaPorts = index.IsNmeaPort() && !capabilities.AllowNmeaPortConfiguration;
            if (index.IsNmea2000() || disableNmeaPorts)
            {
                ConfigureButton.Visibility = Visibility.Collapsed;
            }
        }

        private static readonly SolidColorBrush _selectedPortBrush = Brushes.PaleVioletRed;

        private Brush _speedLabelBrush = Brushes.Black;

        public Brush SpeedLabelBrush
        {
            get => _speedLabelBrush;
            set
            {
                // Each setter returns early on an equal value, so PropertyChanged fires only on a
                // real change.
                if (Equals(value, _speedLabelBrush)) return;
                _speedLabelBrush = value;
                OnPropertyChanged();
            }
        }

        private string _speedLabel = "";

        public string SpeedLabel
        {
            get => _speedLabel;
            private set
            {
                if (value == _speedLabel) return;
                _speedLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// null! is safe in practice because both constructors assign PortName and PortLabel
        /// through their setters.
        /// </summary>
        private string _portName = null!;

        public string PortName
        {
            get => _portName;
            set
            {
                if (value == _portName) return;
                _portName = value;
                OnPropertyChanged();
            }
        }

        private string _portLabel = null!;

        public string PortLabel
        {
            get => _portLabel;
            set
            {
                if (value == _portLabel) return;
                _portLabel = value;
                OnPropertyChanged();
            }
        }

        private int _loadPercentage;

        public int LoadPercentage
        {
            get => _loadPercentage;
            set
            {
                if (value == _loadPercentage) return;
                _loadPercentage = value;
                OnPropertyChanged();
            }
        }

        private string _loadPercentageString = "";

        public string LoadPercentageString
        {
            get => _loadPercentageString;
            private set
            {
                if (value == _loadPercentageString) return;
                _loadPercentageString = value;
                OnPropertyChanged();
            }
        }

        public void UpdateConfig(IPortConfiguration configuration, bool selected)
        {
            if (configuration.IsBackup)
            {
                // A backup port's name is followed by the name of the input it backs up, in
                // parentheses.
                PortName = $"{_index.GetPortName()} ({configuration.BackupForInput.GetPortName()})";
            }
            else
            {
                PortName = _index.GetPortName();
            }

            PortLabel = configuration.Label;
            // Only serial ports have a baud rate; every other port gets an empty speed text.
            if (_index.IsSerialPort())
            {
                SpeedLabel = $"{configuration.BaudRate} Baud";
            }
            else
            {
                SpeedLabel = "";
            }

            // The same shared brush marks whichever port is selected; every other port gets
            // GhostWhite.
            MainBorder.Background = selected ? _selectedPortBrush : Brushes.GhostWhite;
        }

        public void UpdateStatus(IPortConfiguration configuration, PortStatus status)
        {
            // The value is clamped to 0–100 before display, e.g. 130 becomes 100 and −5 becomes 0;
            // the string is built from the clamped value.
            LoadPercentage = Math.Min(100, Math.Max(0, status.capacityPercentage));
            LoadPercentageString = LoadPercentage + "%";

            if (_index.IsSerialPort())
            {
                // An actual rate of 0 counts as no measurement: the configured rate is shown and
                // the brush keeps its previous colour.
                if (status.actualBaudRate != 0)
                {
                    // Example: configured 4800 and measured 38400 shows "38400 Baud" in red, while
                    // a measured 4800 shows it in black.
                    if (status.actualBaudRate != configuration.BaudRate)
                    {
                        SpeedLabelBrush = Brushes.Red;
                    }
                    else
                    {
                        SpeedLabelBrush = Brushes.Black;
                    }

                    SpeedLabel = $"{status.actualBaudRate} Baud";
                }
                else
                {
                    SpeedLabel = $"{configuration.BaudRate} Baud";
                }
            }
        }

        /// <summary>
        /// Any mouse button pressed on the border selects the port.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnSelectClicked();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            OnConfigureButtonClicked();
        }

        private void TraceButton_Click(object sender, RoutedEventArgs e)
        {
            OnTraceButtonClicked();
        }

        public event EventHandler<PortClickEventArgs>? ConfigureButtonClicked;

        public event EventHandler<PortClickEventArgs>? TraceButtonClicked;

        public event EventHandler<PortClickEventArgs>? SelectClicked;

        private void OnConfigureButtonClicked()
        {
            ConfigureButtonClicked?.Invoke(this, MakeClickArgs());
        }

        private void OnTraceButtonClicked()
        {
            TraceButtonClicked?.Invoke(this, MakeClickArgs());
        }

        private void OnSelectClicked()
        {
            SelectClicked?.Invoke(this, MakeClickArgs());
        }

        private PortClickEventArgs MakeClickArgs()
        {
            return new PortClickEventArgs
            {
                PortIndex = _index,
                CtrlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
            };
        }
    }
}
