/*
 * Control for two relay outputs. Each of its two configure buttons raises ConfigureButtonClicked
 * with RelayNumber 1 or 2, so one subscriber can handle both relays by checking the number.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace HubSet;

public sealed partial class RelayOutBox : INotifyPropertyChanged
{
    public RelayOutBox()
    {
        InitializeComponent();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ConfigureButton1_Click(object sender, RoutedEventArgs e)
    {
        // Relay numbers start at 1, not 0.
        ConfigureButtonClicked?.Invoke(this, new RelayClickEventArgs { RelayNumber = 1 });
    }

    private void ConfigureButton2_Click(object sender, RoutedEventArgs e)
    {
        ConfigureButtonClicked?.Invoke(this, new RelayClickEventArgs { RelayNumber = 2 });
    }

    public event EventHandler<RelayClickEventArgs>? ConfigureButtonClicked;
}
