/*
 * Backs a serial port form by passing label, baud rate, filters and backup source through to the
 * assigned PortConfiguration object. PortIndex picks the port being edited. It drives the port
 * name, the backup choices, whether the backup controls show and whether the printer command can
 * run. The printer command opens a modal dialog filled from the configuration and copies its
 * values back when the dialog returns true.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using nHubLib;
using nHubLib.Configuration;
using nHubLib.Utilities;
using System.Windows;

namespace HubSet
{
    public class SerialPortConfigurationFormViewModel
    {
        private static readonly int[] _availableRates = new[] { 4800, 9600, 19200, 38400, 57600, 115200 };

        private PortConfiguration _portConfiguration;
        public string PortLabel
        {
            get => PortConfiguration.Label;
            set => PortConfiguration.Label = value;
        }

        public DelegateCommand PrinterConfigCommand { get; private set; }

        public SerialPortConfigurationFormViewModel()
        {
            // The lambda reads PortIndex each time availability is checked, so the result follows
            // the port index at that moment, not the one at construction.
            PrinterConfigCommand = new DelegateCommand(ShowPrinterConfig,
                () => PortUtilities.IsSerialOutput(PortIndex));
        }

        private void ShowPrinterConfig()
        {
            var printerVM = new PrinterConfigurationFormViewModel {
                PortIndex = PortIndex,
                OutputFormat = PortConfiguration.PrinterOutputFormat,
                TriggerInput = PortConfiguration.PrinterTriggerInput,
                EnableInput = PortConfiguration.PrinterEnableInput,
                AutoPrintInterval = PortConfiguration.PrinterAutoPrintIntervalSeconds
            };
            // Copies the form's current printer values into the configuration and sends it to the
            // device. Those values therefore stay in the configuration even if the dialog later
            // returns false.
            printerVM.PrePrintAction = () =>
            {
                ReadPrinterConfigurationFromForm(printerVM);
                UIContext.Instance.SendConfigToDevice();
            };
            var wnd = new PrinterConfigurationForm {
                DataContext = printerVM
            };
            bool? result = wnd.ShowDialog();

            if (result == true)
                ReadPrinterConfigurationFromForm(printerVM);
        }

        private void ReadPrinterConfigurationFromForm(PrinterConfigurationFormViewModel vm)
        {
            PortConfiguration.PrinterOutputFormat = vm.OutputFormat;
            PortConfiguration.PrinterTriggerInput = vm.TriggerInput;
            PortConfiguration.PrinterEnableInput = vm.EnableInput;
            PortConfiguration.PrinterAutoPrintIntervalSeconds = vm.AutoPrintInterval;
        }

        public int[] AvailableBaudRates => _availableRates;
        public IEnumerable<ComboBoxItem> BackupOptions
        {
            get
            {
                yield return new ComboBoxItem { Tag = PortIndex.Invalid, Content = "Not Backup" };
                // Offers the first six PortIndex values (casts of 0 to 5) except the port being
                // edited, so a port is never offered as its own backup. For example, when
                // PortIndex has the value 2, the choices are 0, 1, 3, 4 and 5.
                for (int i = 0; i < 6; i++)
                {
                    var port = (PortIndex)i;
                    if (port == PortIndex)
                        continue;
                    yield return new ComboBoxItem { Tag = port, Content = PortUtilities.GetPortName(port) };
                }
            }
        }

        public PortIndex BackupSelection {
            get => PortConfiguration.BackupForInput;
            set => PortConfiguration.BackupForInput = value;
        }

        public PortConfiguration PortConfiguration
        {
            get => _portConfiguration;
            set
            {
                _portConfiguration = value;
                DelegateCommand.UpdateCommands(this);
            }
        }
        public int BaudRate {
            get => PortConfiguration.BaudRate;
            set => PortConfiguration.BaudRate = value;
        }
        public string ExcludeFilter {
            get => PortConfiguration.ExcludeFilter;
            set => PortConfiguration.ExcludeFilter = value;
        }
        public string IncludeFilter {
            get => PortConfiguration.IncludeFilter;
            set => PortConfiguration.IncludeFilter = value;
        }

        public string PortName => PortUtilities.GetPortName(PortIndex);

        public PortIndex PortIndex { get; set; }

        /// <summary>
        /// Backup controls show only when PortIndex lies between In1 and In6 inclusive, compared by
        /// the enum's numeric order.
        /// </summary>
        public Visibility ShowBackupControls => PortIndex >= PortIndex.In1 && PortIndex <= PortIndex.In6 ? Visibility.Visible : Visibility.Collapsed;
    }
}
