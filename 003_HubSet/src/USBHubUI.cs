using System.Windows;
using System.Windows.Controls;
using nHubLib;
using nHubLib.Configuration;

namespace HubSet;

/// <summary>
/// The windows that the main window's port and relay boxes open: a port's configuration form, its
/// trace window, a relay's configuration form, and the StatusWindow that a port's context menu
/// offers as "Show Statistics". Every window is owned by the main window.
/// </summary>
public static class USBHubUI
{
    private static Window Owner => Application.Current.MainWindow;

    public static void AddPortMenu(UIContext context, FrameworkElement portBox)
    {
        var showStatistics = new MenuItem { Header = "Show Statistics" };
        showStatistics.Click += (_, _) => ShowStatistics(context);
        var menu = new ContextMenu { Items = { showStatistics } };
        // StatusWindow reads the device as it opens, so the item is offered only while an
        // application is connected.
        menu.Opened += (_, _) => showStatistics.IsEnabled = context.DeviceFound && !context.BootloaderRunning;
        portBox.ContextMenu = menu;
    }

    public static void ShowStatistics(UIContext context) => new StatusWindow(context) { Owner = Owner }.Show();

    public static void ShowTrace(UIContext context, PortIndex port)
    {
        var viewModel = new TraceWindowViewModel(context, port, context.Configuration.GetPortConfig(port).BaudRate);
        var window = new TraceWindow { DataContext = viewModel, Owner = Owner, Title = $"Trace - {port.GetPortName()}" };
        // Closing the window ends the trace subscription.
        window.Closed += (_, _) => viewModel.Dispose();
        window.Show();
    }

    /// <summary>
    /// Returns true when the form was confirmed. NMEA 2000 ports have no form, so nothing opens
    /// for them.
    /// </summary>
    public static bool ConfigurePort(UIContext context, PortIndex port)
    {
        var configuration = context.Configuration.GetPortConfig(port);
        Window? form = configuration switch
        {
            EthernetConfiguration ethernet => new EthernetConfigurationForm { DataContext = new EthernetConfigurationFormViewModel { PortConfiguration = ethernet } },
            // PortIndex is set first: the command availability that PortConfiguration's setter
            // refreshes reads it.
            PortConfiguration serial => new SerialPortConfigurationForm { DataContext = new SerialPortConfigurationFormViewModel { PortIndex = port, PortConfiguration = serial } },
            _ => null
        };
        if (form is null || !ShowForm(form, configuration))
            return false;
        context.RunPostConfigurationFormChecks(port);
        context.ConfigNeedsSaving = true;
        return true;
    }

    public static bool ConfigureRelay(UIContext context, int relayNumber)
    {
        var configuration = relayNumber == 1 ? context.Configuration.Relay1 : context.Configuration.Relay2;
        var form = new RelayConfigurationForm { DataContext = new RelayConfigurationFormViewModel { PortName = $"RELAY {relayNumber}", PortConfiguration = configuration } };
        if (!ShowForm(form, configuration))
            return false;
        context.ConfigNeedsSaving = true;
        return true;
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
