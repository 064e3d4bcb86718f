using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using nHubLib;
using nHubLib.Firmware;
using nHubLib.Utilities;


namespace HubSet;

/// <summary>
///     Interaction logic for DefaultConfigSelectorForm.xaml
/// </summary>
public partial class DefaultConfigSelectorForm : Window, INotifyPropertyChanged
{
    public DefaultConfigSelectorForm()
    {
        InitializeComponent();
        // Bindings to ConfigItems and ItemSelected resolve against this window itself.
        DataContext = this;
    }

    private readonly FirmwareEntry _firmwareImage = null!;

    /// <summary>
    /// Must be set in the object initializer. The combo binds to ConfigItems in the constructor,
    /// before this is set, so setting it raises ConfigItems for the combo to read again.
    /// </summary>
    public required FirmwareEntry FirmwareImage
    {
        get => _firmwareImage;
        init
        {
            _firmwareImage = value;
            OnPropertyChanged(nameof(ConfigItems));
        }
    }

    public IEnumerable<ConfigBuilder> ConfigItems => FirmwareImage.ConfigBuilders;

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // Read SelectedItem only after a true DialogResult. Cancel leaves it unset.
        SelectedItem = Combo.SelectedItem as ConfigBuilder;
        DialogResult = true;
        Close();
    }

    public ConfigBuilder? SelectedItem { get; set; }

    public bool ItemSelected => Combo.SelectedIndex >= 0;

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // ItemSelected is computed and has no setter to raise this. Without it the OK button stays
        // disabled.
        OnPropertyChanged(nameof(ItemSelected));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        DelegateCommand.UpdateCommands(this);
    }
}
