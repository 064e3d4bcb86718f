/*
 * View model for a printer configuration form. Its three commands set a default output template,
 * run a print on the port in PortIndex, and open bundled printer instructions. PrintNow depends on
 * UIContext.Instance: its command is built with a check on DeviceFound, and it hands the print to
 * UIContext. Only SetDefaultFormat raises PropertyChanged; the other settable properties never do.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using nHubLib;
using nHubLib.Utilities;

namespace HubSet;

public sealed class PrinterConfigurationFormViewModel : INotifyPropertyChanged
{
    public DelegateCommand SetDefaultCommand { get; set; }

    public DelegateCommand PrintNowCommand { get; set; }

    public DelegateCommand ShowInstructionsCommand { get; set; }

    public PortIndex PortIndex { get; set; }

    public string PortName => PortUtilities.GetPortName(PortIndex);

    /// <summary>
    /// PrintNow calls this with no null check, so it must be assigned before the print command can
    /// run.
    /// </summary>
    public Action PrePrintAction { get; set; }

    public PrinterConfigurationFormViewModel()
    {
        SetDefaultCommand = new DelegateCommand(SetDefaultFormat);
        // The second delegate ties this command to whether UIContext.Instance has found a device.
        PrintNowCommand = new DelegateCommand(PrintNow, () => UIContext.Instance.DeviceFound);
        ShowInstructionsCommand = new DelegateCommand(ShowDpu414Instructions);
    }

    private void ShowDpu414Instructions()
    {
        // A fixed name in the temp folder, so every call overwrites the file the previous call
        // wrote.
        var instructionFile = Path.Combine(Path.GetTempPath(), "Instructions.html");

        {
            var assembly = Assembly.GetExecutingAssembly();

            const string resourceName = "HubSet.Resources.PrinterDpu414Instructions.html";
            // A resource that is not embedded under this exact name throws here instead of writing
            // an empty file.
            using var stream = assembly.GetManifestResourceStream(resourceName) ??
                               throw new MissingManifestResourceException(
                                "Couldn't find resource named " + resourceName + " in " + assembly.FullName);

            var content = new byte[stream.Length];
            // ReadExactly throws if the stream ends before Length bytes, so a partial file is
            // never written.
            stream.ReadExactly(content, 0, content.Length);
            File.WriteAllBytes(instructionFile, content);
        }

        // UseShellExecute lets the shell open the .html file with its associated program; without
        // it the file would be started as an executable.
        Process.Start(new ProcessStartInfo(instructionFile) { UseShellExecute = true });
    }

    public string? OutputFormat { get; set; }

    public int TriggerInput { get; set; }

    public int EnableInput { get; set; }

    public int AutoPrintInterval { get; set; }

    public IEnumerable<ComboBoxItem> DigitalInputs
    {
        get
        {
            // Each enumeration yields new items; Tag 0 stands for no input and 1–3 for the
            // numbered inputs.
            yield return new ComboBoxItem { Content = "N/A", Tag = 0 };
            yield return new ComboBoxItem { Content = "DI1", Tag = 1 };
            yield return new ComboBoxItem { Content = "DI2", Tag = 2 };
            yield return new ComboBoxItem { Content = "DI3", Tag = 3 };
        }
    }

    private void PrintNow()
    {
        PrePrintAction();
        UIContext.Instance.PrintNow(PortIndex);
    }

    private void SetDefaultFormat()
    {
        OutputFormat =
            "{DATE} {TIME} - {REASON}\r\n{LAT} {LONG} COG: {COG}\r\nSOG: {SOG} STW: {STW} HEAD: {HDT}\r\nDEPTH: {DEPTH} TRUE WIND: {TWDIR} {TWSPD}\r\n----------------------------------------";
        // The name is passed explicitly because the call comes from outside the property setter,
        // where CallerMemberName would supply the wrong name.
        OnPropertyChanged("OutputFormat");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
