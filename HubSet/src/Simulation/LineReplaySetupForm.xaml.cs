/*
 * Dialog whose OK button sets DialogResult to true, which closes it and reports acceptance to
 * ShowDialog.
 */
using System.Windows;
using nHubLib.Utilities;

namespace HubSet.Simulation;

public partial class LineReplaySetupForm : Window
{
    public LineReplaySetupForm()
    {
        InitializeComponent();
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
