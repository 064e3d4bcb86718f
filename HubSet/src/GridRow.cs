/*
 * Holds one grid row: a title string paired with an array of integer values.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using nHubLib;
using nHubLib.Configuration;

namespace HubSet
{
    internal class GridRow
    {
        public string Title { get; set; }
        public int[] Values { get; set; }
    }
}
