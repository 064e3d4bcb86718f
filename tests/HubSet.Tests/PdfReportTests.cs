/*
 * Builds a configuration whose first input is labelled and routed to two outputs, with the second
 * input backing up the first. It renders the configuration through PdfReport into memory and
 * checks that the bytes look like a real PDF.
 */
using System.Text;
using nHubLib;
using nHubLibUI.Reporting;
using Xunit;

namespace HubSet.Tests;

public class PdfReportTests
{
    [Fact]
    public void AReportIsWrittenAsAPdf()
    {
        var config = new SystemConfiguration { ProjectTitle = "Bridge" };
        config.Input1.Label = "GPS";
        config.Input1.OutputMask = PortUtilities.CreateOutputMask(PortIndex.Out2) | PortUtilities.CreateOutputMask(PortIndex.EthernetOut);
        config.Input2.BackupForInput = PortIndex.In1;
        var report = new PdfReport();
        report.GenerateReport(config);

        using var stream = new MemoryStream();
        report.SaveReport(stream);

        Assert.True(stream.Length > 1000);
        // Only the first eight bytes are decoded, which is enough to find the %PDF marker that
        // starts the file.
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(stream.ToArray(), 0, 8));
    }
}
