using System.ComponentModel;
using System.Windows;
using HubSet.AppWindows;
using nHubLib;
using nHubLib.Utilities;

namespace FirmwareRepository.Applications.DeadReckon;

/// <summary>
/// This is a minimum interface with just enough implementation to allow parsing to be left in editor.
/// All actual config display settings are handled by the viewmodel
/// </summary>
public partial class DeadReckonForm
{
    private readonly DeadReckonFormViewModel _vm;

    public DeadReckonForm()
    {
        // The parameterless constructor leaves _vm null, so LoadConfig and closing the window must
        // not be called on an instance created this way.
        _vm = null!;
        InitializeComponent();
    }

    public DeadReckonForm(IContext? context)
    {
        InitializeComponent();
        _vm = new DeadReckonFormViewModel(context);
        DataContext = _vm;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Releases the view model when the window closes, before the base handler runs.
        _vm.Dispose();
        base.OnClosing(e);
    }

    public void LoadConfig(SystemConfiguration config)
    {
        _vm.LoadConfig(config);
    }
}
