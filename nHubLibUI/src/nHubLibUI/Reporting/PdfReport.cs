/*
 * Renders a one-page PDF of a system configuration. GenerateReport sets the shared document, page
 * and configuration fields, then draws the title, a routing diagram and a two-column port summary
 * in that order. Each drawing step opens its own XGraphics on the same page. The diagram has
 * output boxes along the top, input boxes along the bottom, and curves for each input-to-output
 * route. SaveReport writes the result and needs GenerateReport to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using nHubLib;
using nHubLib.Configuration;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Drawing.Layout.enums;
using PdfSharpCore.Pdf;

namespace nHubLibUI.Reporting;

public class PdfReport
{
    /// <summary>
    /// Indexed in parallel with _inputIndices, so each input's connection lines get the color at
    /// the same position.
    /// </summary>
    readonly static XColor[] _inputColors =
    [
        XColors.Cyan,
        XColors.Red,
        XColors.Orange,
        XColors.Yellow,
        XColors.Green,
        XColors.Blue,
        XColors.Magenta,
        XColors.Brown
    ];

    /// <summary>
    /// Array order sets each input's box position from left to right, and which color its lines
    /// get.
    /// </summary>
    readonly PortIndex[] _inputIndices =
    [
        PortIndex.In1,
        PortIndex.In2,
        PortIndex.In3,
        PortIndex.In4,
        PortIndex.In5,
        PortIndex.In6,
        PortIndex.Nmea2000In,
        PortIndex.GnssIn
    ];

    readonly PortIndex[] _outputIndices =
    [
        PortIndex.Out1,
        PortIndex.Out2,
        PortIndex.Out3,
        PortIndex.Out4,
        PortIndex.Out5,
        PortIndex.Out6,
        PortIndex.EthernetOut,
        PortIndex.Nmea2000Out
    ];

    /// <summary>
    /// Loops index _inputIndices and _inputColors directly, so both arrays must hold at least this
    /// many entries.
    /// </summary>
    const int inputCount = 8;
    /// <summary>
    /// Only the first seven outputs are drawn in the diagram, so Nmea2000Out appears in the summary
    /// column but never gets a box or connection lines.
    /// </summary>
    const int outputCount = 7;

    /// <summary>
    /// These fields are assigned only in GenerateReport, and every draw method and SaveReport reads
    /// them.
    /// </summary>
    PdfDocument _document;
    PdfPage _page;
    SystemConfiguration _config;

    public void GenerateReport(SystemConfiguration config)
    {
        _document = new PdfDocument();
        _page = _document.AddPage();
        _config = config;

        DrawTitle();

        DrawDiagram();

        DrawSummary();
    }

    void DrawTitle()
    {
        using var graphics = XGraphics.FromPdfPage(_page);

        var font = new XFont("Verdana", 14, XFontStyle.Bold);
        // The title rectangle starts 2% down the page and spans the full width, so TopCenter
        // centers the title horizontally near the top edge.
        XRect textRect = new(0, _page.Height*2/100,
            _page.Width, _page.Height);
        var title = string.IsNullOrEmpty(_config.ProjectTitle)
            ? ""
            : _config.ProjectTitle;
        graphics.DrawString(title, font,
            XBrushes.CornflowerBlue, textRect,
            XStringFormats.TopCenter);
    }

    void DrawSummary()
    {
        using var graphics = XGraphics.FromPdfPage(_page);

        // On a 600-point-wide page the summary block starts 54 points from the left and 492 points
        // wide, below the diagram, which ends at 38% of the page height.
        XRect textRect = new(_page.Width * 9 / 100, _page.Height * 40 / 100,
            _page.Width * 82 / 100, _page.Height * 60 / 100);

        // The NMEA 2000 input is drawn in the diagram but left out of the summary.
        DrawPortGroup(graphics, textRect, _inputIndices.Where(idx => idx != PortIndex.Nmea2000In));

        // Moves the output column right by 55% of the block width, for example 270.6 points for a
        // 492-point block, with the top unchanged.
        textRect.Offset(textRect.Width * 55/100f, 0);

        DrawPortGroup(graphics, textRect, _outputIndices);
    }

    void DrawPortGroup(XGraphics graphics, XRect textRect, IEnumerable<PortIndex> ports)
    {
        var titleFont = new XFont("Verdana", 14, XFontStyle.Bold);
        var contentFont =  new XFont("Tahoma", 11);

        foreach (var portIndex in ports)
        {
            var genericConfig = _config.GetPortConfig(portIndex);
            // Only PortConfiguration entries carry baud rate, filters and backup info; the
            // Ethernet type is handled separately below, and any other type gets just its title
            // line.
            var config = genericConfig as PortConfiguration;

            string portLabel;
            if (config?.IsBackup == true)
            {
                // A backup port's title adds the name of the input it backs up, in parentheses.
                portLabel = $"{PortUtilities.GetPortName(portIndex)} ({PortUtilities.GetPortName(config.BackupForInput)})";
            }
            else
            {
                portLabel = PortUtilities.GetPortName(portIndex);
            }

            if (!string.IsNullOrEmpty(genericConfig.Label))
                portLabel += " - " + genericConfig.Label;

            graphics.DrawString(portLabel, titleFont, XBrushes.CornflowerBlue, textRect,
                XStringFormats.TopLeft);
            // Each title advances 18 points. A body adds 50 more, so a port with details takes 68
            // points and a title-only port takes 18.
            textRect.Offset(0, 18);

            var portText = new StringBuilder(128);

            if (config != null)
            {
                portText.AppendFormat("Speed: {0} baud    Inactivity time: {1:f1}s\r\n", config.BaudRate,
                    config.ActivityTimeoutMilliseconds / 1000);
                portText.AppendFormat("Exclude: {0}\r\n", FormatExcludeFilter(config.ExcludeFilter));
                portText.AppendFormat("Include: {0}\r\n", FormatIncludeFilter(config.IncludeFilter));
            }
            else if (genericConfig is EthernetConfiguration ethernetConfig)
            {
                // IPAddress turns each stored address value into dotted text.
                portText.AppendFormat("IP: {0}\r\n", new IPAddress(ethernetConfig.IpAddress));
                portText.AppendFormat("Mask: {0}\r\n", new IPAddress(ethernetConfig.NetworkMask));
                portText.AppendFormat("Gateway: {0}\r\n", new IPAddress(ethernetConfig.Gateway));
                portText.AppendFormat("UDP Port: {0}\r\n", ethernetConfig.UdpListeningPort);
                portText.AppendFormat("TCP Port: {0}\r\n", ethernetConfig.TcpListeningPort);
            }

            if (portText.Length > 0)
            {
                var position = new TextFormatAlignment
                {
                    Horizontal = XParagraphAlignment.Default,
                    Vertical = XVerticalAlignment.Top
                };
                // XTextFormatter wraps the text to the rectangle's width and breaks lines at each
                // \r\n.
                var portTextFormatter = new XTextFormatter(graphics) { Alignment = XParagraphAlignment.Left };
                portTextFormatter.DrawString(portText.ToString(), contentFont, XBrushes.Black, textRect, position);
                textRect.Offset(0, 50);
            }
        }
    }

    /// <summary>
    /// An empty exclude filter reads as "Nothing", while an empty include filter reads as "N/A".
    /// </summary>
    string FormatExcludeFilter(string? excludeFilter)
    {
        if (string.IsNullOrEmpty(excludeFilter))
            return "Nothing";

        return excludeFilter;
    }

    string FormatIncludeFilter(string? includeFilter)
    {
        if (string.IsNullOrEmpty(includeFilter)) return "N/A";

        return includeFilter;
    }

    void DrawDiagram()
    {
        using var graphics = XGraphics.FromPdfPage(_page);

        // The diagram occupies 10% to 90% of the page width and 8% to 38% of its height.
        XRect textRect = new(_page.Width * 10 / 100, _page.Height * 8 / 100,
            _page.Width * 8 / 10, _page.Height * 3 / 10);

        graphics.Save();
        // Drawing below uses coordinates relative to the diagram's top-left corner; Restore undoes
        // this before the border is drawn.
        graphics.TranslateTransform(textRect.Left, textRect.Top);

        // With a 480-point-wide area, each of the eight slots is 60 wide. Inputs sit at 5/6 of the
        // height, and lines end at 0.9 of a slot height, which is the bottom edge of the output
        // boxes.
        var portWidth = textRect.Width / Math.Max(inputCount, outputCount);
        var portHeight = textRect.Height / 6;
        var inputY = portHeight * 5;
        var outputY = portHeight * 0.9;
        // Lines are drawn before the boxes, so the box outlines cover the line ends.
        DrawConnectionLines(graphics, portWidth, inputY, outputY);

        // The 5% shift plus the 90%-wide box centers each box in its slot.
        graphics.TranslateTransform(portWidth * 5 / 100, 0);
        var font = new XFont("Segoe", 8, XFontStyle.Bold);
        var position = new TextFormatAlignment
        {
            Horizontal = XParagraphAlignment.Default,
            Vertical = XVerticalAlignment.Top
        };
        var textFormatter = new XTextFormatter(graphics);
        textFormatter.Alignment = XParagraphAlignment.Center;

        for (var i = 0; i < inputCount; i++)
        {
            var portRect = new XRect(portWidth * i, inputY, portWidth * 90 / 100, portHeight * 90 / 100);
            graphics.DrawRectangle(XPens.Black, portRect);
            // Moves the label 6 points down and 3 points narrower, so it sits inside the box
            // outline.
            portRect.Offset(0, 6);
            portRect.Width -= 3;
            textFormatter.DrawString(MakePortLabel(_inputIndices[i]), font, XBrushes.Black, portRect, position);
        }

        for (var i = 0; i < outputCount; i++)
        {
            var portRect = new XRect(portWidth * i, 0, portWidth * 90 / 100, portHeight * 90 / 100);
            graphics.DrawRectangle(XPens.Black, portRect);
            portRect.Offset(0, 6);
            portRect.Width -= 3;
            textFormatter.DrawString(MakePortLabel(_outputIndices[i]), font, XBrushes.Black, portRect, position);
        }

        graphics.Restore();

        // The rounded border is drawn in page coordinates, 5 points outside the diagram area on
        // every side.
        textRect.Inflate(5, 5);
        graphics.DrawRoundedRectangle(new XPen(XColors.Black, 2),
            textRect, new XSize(4, 4));
    }

    /// <summary>
    /// The port name comes first, and the label goes on a second line when it is set.
    /// </summary>
    string MakePortLabel(PortIndex portIndex)
    {
        var portName = PortUtilities.GetPortName(portIndex);
        var label = _config.GetPortConfig(portIndex).Label;
        if (string.IsNullOrEmpty(label)) return portName;
        return portName + "\r\n" + label;
    }

    /// <summary>
    /// For each input, draws one curve to every drawn output whose bit is set in the input's
    /// OutputMask.
    /// </summary>
    void DrawConnectionLines(XGraphics graphics, double portWidth, double inputY, double outputY)
    {
        for (var inputIndex = 0; inputIndex < inputCount; inputIndex++)
        {
            var inputConfig = _config.GetPortConfig(_inputIndices[inputIndex]);
            var color = _inputColors[inputIndex];
            // At 60% opacity, overlapping routes stay distinguishable.
            color.A = 0.6;

            var pen = new XPen(color, 2);
            // Backup inputs are drawn with dotted lines.
            if (inputConfig.IsBackup)
                pen.DashStyle = XDashStyle.Dot;

            for (var outputIndex = 0; outputIndex < outputCount; outputIndex++)
            {
                var output = _outputIndices[outputIndex];
                if ((inputConfig.OutputMask & PortUtilities.CreateOutputMask(output)) == 0)
                    continue;

                var inputX = portWidth * inputIndex + portWidth / 2.0;
                // Arrival points are spread across the output slot by input index. In a 60-point
                // slot, input 0 lands 17.1 points in and input 7 lands 47.1 points in, so routes
                // from different inputs do not meet at one point.
                var outputX = outputIndex * portWidth + (4 + inputIndex) * portWidth / 14.0;

                // control points
                var middleY = (inputY + outputY) / 2.0;

                var startPoint = new XPoint(inputX, inputY);
                var endPoint = new XPoint(outputX, outputY);

                // Both control points are placed at mid-height, so each curve leaves the input
                // vertically and arrives at the output vertically.
                var firstControlPoint = new XPoint(inputX, middleY);
                var secondControlPoint = new XPoint(outputX, middleY);

                graphics.DrawBezier(pen, startPoint, firstControlPoint, secondControlPoint, endPoint);
            }
        }
    }

    public void SaveReport(Stream stream)
    {
        // The false argument leaves the stream open for the caller to close.
        _document.Save(stream, false);
    }
}
