/*
 * Modal dialog for serial port settings: once it loads, focus moves to the first focusable
 * control, and OK or Cancel close it with DialogResult set to true or false.
 */
using System.Windows;

namespace HubSet; 

public partial class SerialPortConfigurationForm : Window
{
    public SerialPortConfigurationForm()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // Without this, the window would open with no control focused.
        MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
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
