/*
 * Holds the protobuf-serialized settings of an NMEA2000 port, including two lists kept parallel by
 * index: KnownDevices holds ISO names and DeviceLabels holds the label for each slot.
 * GetDeviceLabel finds a device's slot and returns its label. SetKnownDevice and SetDeviceLabel
 * grow their list up to 20 slots. AssignDeviceToLabel moves a device into the slot of an existing
 * label.
 */
using System.Collections.Generic;
using nHubLib.Configuration;
using ProtoBuf;

namespace nHubLib
{
    [ProtoContract]
    // ReSharper disable once ClassNeverInstantiated.Global
    public class Nmea2000Configuration : IPortConfiguration
    {
        [ProtoMember(2, IsPacked = true)] public List<int>? RxExcludeFilter { get; set; }
        [ProtoMember(3, IsPacked = true)] public List<int>? RxIncludeFilter { get; set; }

        [ProtoMember(4, IsPacked = true)] public List<int>? TxExcludeFilter { get; set; }
        [ProtoMember(5, IsPacked = true)] public List<int>? TxIncludeFilter { get; set; }

        [ProtoMember(6)]
        public uint OutputMask { get; set; }
        [ProtoMember(7)] public string? Label { get; set; }

        [ProtoMember(8)]
        public int DeviceInstance { get; set; }

        /// <summary>
        /// Claim an address using the NMEA2000 address claim procedure
        /// </summary>
        [ProtoMember(9)]
        public bool RequestAddress { get; set; }

        /// <summary>
        /// OverwriteList makes deserialization replace the list instead of appending to it.
        /// </summary>
        [ProtoMember(10, IsPacked = true, OverwriteList = true)]
        public List<ulong> KnownDevices { get; set; } = null!;
        [ProtoMember(11, IsPacked = true, OverwriteList = true)]
        public List<string> DeviceLabels { get; set; } = null!;

        public bool IsBackup => false;
        public PortIndex BackupForInput => PortIndex.Invalid;

        public int BaudRate { get => 250000; set {} }

        public string GetDeviceLabel(ulong isoName)
        {
            if (isoName == 0)
                return "N/A";
            // The slot index links a device to its label in DeviceLabels.
            var index = KnownDevices.IndexOf(isoName);

            if (index < 0)
                return "-";

            // Falls back to a lowercase letter when there is no label for the slot; index 2 gives
            // "c".
            if (index >= DeviceLabels.Count)
                return $"{(char)('a' + index)}";

            return DeviceLabels[index];
        }

        public void SetKnownDevice(int index, ulong isoName)
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, 20);
            // Pads with zero ISO names, which GetDeviceLabel reports as "N/A".
            while (KnownDevices.Count <= index)
                KnownDevices.Add(0);
            KnownDevices[index] = isoName;
        }

        public void SetDeviceLabel(int index, string label)
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, 20);
            // Pads with uppercase letters by position; with one label present the next pad is "B".
            while (DeviceLabels.Count <= index)
                DeviceLabels.Add($"{(char)('A' + DeviceLabels.Count)}");
            DeviceLabels[index] = label;
        }

        public void AssignDeviceToLabel(ulong isoName, string label)
        {
            var labelIndex = DeviceLabels.IndexOf(label);
            if (labelIndex < 0) return; // should never happen
            // A device holds one label, so its old slot is cleared before the new one is set.
            var oldIndex = KnownDevices.IndexOf(isoName);
            if (oldIndex >= 0) KnownDevices[oldIndex] = 0;
            // Overwrites any device already in the label's slot; a slot index of 20 or more throws
            // after the old slot was already cleared.
            SetKnownDevice(labelIndex, isoName);
        }
    }
}
