/*
 * Modal dialog for editing the Ethernet settings. OK and Cancel set DialogResult to true or false
 * for the caller, then close the window.
 */
using System.Windows;

namespace HubSet;

/// <summary>
///     Interaction logic for EthernetConfigurationForm.xaml
/// </summary>
public partial class EthernetConfigurationForm : Window
{
    public EthernetConfigurationForm()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // Once the window is shown, moves keyboard focus to the first focusable control.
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
