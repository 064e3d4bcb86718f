/*
 * Main window that uses a MainWindowViewModel as its data context and polls it for a device
 * connection once at load and then every second. It forwards live port status to HubView and asks
 * before closing when the configuration has not been sent. It also passes button clicks and
 * Ctrl+Shift key presses to the view model.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace HubSet;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainWindowViewModel _vm;
    private readonly DispatcherTimer _updateTimer;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _vm = new MainWindowViewModel();
        _vm.PropertyChanged += (_, e) =>
        {
            // Only PortStatusLive changes are forwarded; other property notifications are ignored
            // here.
            if (e.PropertyName == nameof(MainWindowViewModel.PortStatusLive))
                HubView.FollowConnection(_vm.PortStatusLive);
        };
        _updateTimer = new DispatcherTimer();
        _updateTimer.Tick += updateTimerTick;
        _updateTimer.Interval = TimeSpan.FromSeconds(1);
        AddVersionToTitle();
        Loaded += WindowLoaded;
    }

    private void AddVersionToTitle()
    {
        Version? version = Assembly.GetExecutingAssembly().GetName().Version;
        // A missing assembly version interpolates as an empty string, leaving just the product
        // name and a trailing space.
        Title = $"{_vm.ProductName} {version}";
    }

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
        _vm.CheckForConnection();
        _updateTimer.Start();
    }

    private void updateTimerTick(object? sender, EventArgs e)
    {
        _vm.CheckForConnection();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        if (_vm.ConfigNeedsSaving)
        {
            // Yes sends the configuration and lets the window close. No closes without sending.
            // Cancel keeps the window open.
            MessageBoxResult result = MessageBox.Show(
                "You have not sent this configuration to the nHub.\r\nWould you like to send it before you exit?",
                "Unsaved Configuration", MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
            if (result == MessageBoxResult.Yes)
                _vm.SendToDeviceCommand.Execute(null);
            else if (result == MessageBoxResult.Cancel)
                e.Cancel = true;
        }
    }

    private void ResetSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        _vm.ResetSettings();
    }

    private async void UpdateCheckButton_Click(object sender, RoutedEventArgs e)
    {
        await _vm.CheckForUpdates();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Any key pressed while both Control and Shift are held toggles the override, and the key
        // still goes to the base handler.
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            _vm.ToggleFirmwareFilterOverride();

        base.OnKeyDown(e);
    }
}
