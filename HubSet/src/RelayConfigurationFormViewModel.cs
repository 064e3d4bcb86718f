/*
 * Exposes a DigitalOutputConfiguration to a relay form by passing each bindable property straight
 * through to the object held in PortConfiguration, so edits change that object in place.
 * PortConfiguration must be assigned before any of those properties is read or written, because
 * they dereference it. Setting it also calls DelegateCommand.UpdateCommands with this view model.
 * AvailableSources builds the choices for the source combo box.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows.Controls;
using nHubLib;
using nHubLib.Utilities;

namespace HubSet
{
    public class RelayConfigurationFormViewModel
    {
        private DigitalOutputConfiguration _configuration;

        public string PortLabel
        {
            get => PortConfiguration.Label;
            set => PortConfiguration.Label = value;
        }

        public PortIndex SourcePort
        {
            // The configuration stores a source mask, not an index. The getter recovers one port
            // from that mask, and the setter replaces the whole mask with one built for the chosen
            // port.
            get => PortUtilities.FindIndexInSourceMask(PortConfiguration.SourceMask);
            set => PortConfiguration.SourceMask = PortUtilities.CreateSourceMask(value);
        }

        public int ActivityTimeout
        {
            get => PortConfiguration.ActivityTimeoutMilliseconds;
            set => PortConfiguration.ActivityTimeoutMilliseconds = value;
        }

        public IEnumerable<ComboBoxItem> AvailableSources
        {
            get
            {
                // The first entry carries PortIndex.Invalid, offered as "Disable".
                yield return new ComboBoxItem { Tag = PortIndex.Invalid, Content = "Disable" };

                // Only these ports are offered as relay sources; Display, Nmea2000In and
                // Nmea2000Out are left out of the list.
                foreach (var port in new[]{
                    PortIndex.In1, PortIndex.In2, PortIndex.In3, PortIndex.In4, PortIndex.In5, PortIndex.In6,
                    PortIndex.Out1, PortIndex.Out2, PortIndex.Out3, PortIndex.Out4, PortIndex.Out5,
                    PortIndex.Out6, PortIndex.EthernetIn, PortIndex.EthernetOut })
                {
                    yield return new ComboBoxItem { Tag = port, Content = PortUtilities.GetPortName(port) };
                }
            }
        }

        public DigitalOutputConfiguration PortConfiguration
        {
            get => _configuration;
            set
            {
                _configuration = value;
                DelegateCommand.UpdateCommands(this);
            }
        }
        public string ExcludeFilter {
            get => PortConfiguration.ExcludeFilter;
            set => PortConfiguration.ExcludeFilter = value;
        }

        public string IncludeFilter {
            get => PortConfiguration.IncludeFilter;
            set => PortConfiguration.IncludeFilter = value;
        }

        /// <summary>
        /// Unlike the other properties, this value is stored here rather than passed through to the
        /// configuration.
        /// </summary>
        public string PortName { get; set; }
    }
}
