using System.Windows;

namespace HubSet;

/// <summary>
/// Shown with ShowDialog by SerialPortConfigurationFormViewModel, with a
/// PrinterConfigurationFormViewModel as DataContext; OK returns true.
/// </summary>
public partial class PrinterConfigurationForm : Window
{
    public PrinterConfigurationForm()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
