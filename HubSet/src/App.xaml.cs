/*
 * Starts the WPF app. A command-line path can write production info to a USB-attached device and
 * then exit; otherwise Velopack runs and the main window opens. An unhandled dispatcher exception
 * shows a message box and ends the process with code 99.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using nHubLib;
using nHubLib.DeviceComms;
using nHubLib.USBComms;
using Velopack;
using Window = System.Windows.Window;

namespace HubSet;

/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    public App()
    {
        Dispatcher.UnhandledException += OnDispatcherUnhandledException;
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show($"An internal error occurred: {e.Exception}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        e.Handled = true;
        Environment.Exit(99);
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        if (e.Args.Length >= 1)
            ProcessCommandLine(e.Args);

        // The SetSer path ends the process before this point, so only normal launches reach
        // Velopack and the main window.
        VelopackApp.Build().Run();
        new MainWindow().Show();
    }

    [DllImport("Kernel32.dll")]
    private static extern uint AllocConsole();


    private void ProcessCommandLine(string[] args)
    {
        // Expects one argument of the form SetSer...:signature:macOffset, and the prefix match
        // ignores case. For example, "SetSerial:7:1042" gives signature 7 and macOffset 1042.
        if (args[0].StartsWith("SetSer", StringComparison.OrdinalIgnoreCase))
        {
            string[] splitParams = args[0].Split(':');
            var usbDeviceFinder = new UsbDeviceFinder();
            DeviceInformation deviceInfo = usbDeviceFinder.FindDevice();
            if (!usbDeviceFinder.DeviceFound)
            {
                Console.WriteLine("Couldn't find USB device");
                Environment.Exit(1);
            }

            int signature = int.Parse(splitParams[1]);
            int macOffset = int.Parse(splitParams[2]);
            using (var connection = new ConnectionManager())
            {
                connection.ConfigureForDevice(deviceInfo);
                var device = new nHubDevice(connection);
                device.WriteProductionInfo(new ProductionInfo { signature = signature, macOffset = macOffset });
            }

            // The value reported as the serial number is the MAC offset just written.
            Console.WriteLine("Serial number set to {0}", macOffset);
            Environment.Exit(0);
        }
    }
}
