/*
 * Lets implementers create a WPF window from a context and an owner window.
 */
using System.Windows;
using nHubLib.Utilities;

namespace nHubLibUI.Firmware;

public interface IFirmwareUISource
{
    Window CreateApplicationWindow(IContext context, Window owner);
}
