/*
 * Lets the user assign this nHub to one of six slots on a multiplex unit whose address is typed
 * into Op50Address. Each slot button calls SelectSlot with a zero-based index. SelectSlot reads
 * this device's ISO name, builds a 19-byte parameter-set payload, splits it into fast packets and
 * sends them on the NMEA 2000 output, then closes the window. Only the constructor that takes a
 * context sets the data binding and the context that SelectSlot relies on.
 */
using System;
using System.Buffers.Binary;
using System.Windows;
using nHubLib;
using nHubLib.NMEA2000.Generation;
using nHubLib.Utilities;

namespace FirmwareRepository.Applications.IEC;

/// <summary>
/// Interaction logic for IECForm.xaml
/// </summary>
public partial class IECForm : Window
{
    private readonly IContext? _uiContext;

    /// <summary>
    /// Bound through DataContext = this, and parsed as an integer only when a slot button is
    /// pressed.
    /// </summary>
    public string Op50Address { get; set; } = "";
   
    public IECForm()
    {
        _uiContext = null;
        InitializeComponent();
    }

    public IECForm(IContext? uiContext)
    {
        _uiContext = uiContext;
        InitializeComponent();

        DataContext = this;
    }
    
     private byte[] BuildSimnetParameterSet(int deviceAddress, int slotNumber, ulong isoName)
     {
         // Slot indices 0 to 5 become the slot bytes 4 to 9 written below.
         if ((slotNumber < 0) || (slotNumber > 5))
             throw new ArgumentOutOfRangeException(nameof(slotNumber), "Slot number must be between 0 and 5");

         byte[] parameterSet = [
             0x41,                           // Source is 65 (nHub PCU)
             0x9F,
             (byte)deviceAddress,            // Target multiplex unit address
             0xFF,                           // Destination wildcard
             0xFF,
             0xFF,                           // Any multiplex unit
             0x2F,                           // Nominal payload 47 bytes
             (byte)(4 + slotNumber),         // Parameter input set slot number
             0x80,                           // SINGLE_SLOT_INPUT_SET
             0x01,                           // Type is NMEA2000_ISO_NAME
             0x08,
             0x00,                           // ISO name, 8 bytes little endian, filled in below
             0x00,
             0x00,
             0x00,
             0x00,
             0x00,
             0x00,
             0x00
         ];
         // Overwrites the eight zero bytes at offsets 11 to 18 with the ISO name.
         BinaryPrimitives.WriteUInt64LittleEndian(parameterSet.AsSpan(11), isoName);
         return parameterSet;
     }
     
    private void SelectSlot(int slotIndex)
    {
        // An empty or non-numeric entry shows a message and sends nothing.
        if(!int.TryParse(Op50Address, out var deviceAddress))
        {
            MessageBox.Show("You must enter a valid OP50 address");
            return;
        }
        
        var device = new nHubDevice(_uiContext!.ConnectionManager);
        var info = device.GetSystemInfo();
        var sequence = BuildSimnetParameterSet(deviceAddress, slotIndex, info.IsoName);
        var packets  = N2K.MakeFastPacketSequence(0, 255, Pgn.SimnetParameterSet, sequence);
        foreach (var packet in packets)
            device.TransmitData(PortIndex.Nmea2000Out, packet);
        
        // The index is zero-based, so SelectSlot(0) reports slot 1.
        MessageBox.Show($"Assigned this nHub to slot {slotIndex + 1} on device {deviceAddress}");
        Close();
    }

    private void SelectSlot1(object sender, RoutedEventArgs e)
    {
        SelectSlot(0);
    }

    private void SelectSlot2(object sender, RoutedEventArgs e)
    {
        SelectSlot(1);
    }

    private void SelectSlot3(object sender, RoutedEventArgs e)
    {
        SelectSlot(2);
    }

    private void SelectSlot4(object sender, RoutedEventArgs e)
    {
        SelectSlot(3);
    }

    private void SelectSlot5(object sender, RoutedEventArgs e)
    {
        SelectSlot(4);
    }

    private void SelectSlot6(object sender, RoutedEventArgs e)
    {
        SelectSlot(5);
    }
}
