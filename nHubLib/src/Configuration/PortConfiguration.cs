/*
 * Holds one port's settings as a protobuf contract, while JSON serialization skips the derived
 * IsBackup flag.
 */
using System.ComponentModel;
using ProtoBuf;
using System.Text.Json.Serialization;

namespace nHubLib.Configuration
{
    [ProtoContract]
    public class PortConfiguration : IPortConfiguration
    {
        /// <summary>
        /// Sets the values kept by any field the data doesn't set: 4800 baud, a 3000 ms activity
        /// timeout and no backup input.
        /// </summary>
        public PortConfiguration()
        {
            BaudRate = 4800;
            ActivityTimeoutMilliseconds = 3000;
            // OutputMask starts at its DefaultValue, all ones: that value is left out of the
            // serialized form, so a missing field must read back as all ones.
            OutputMask = unchecked((uint)-1);
            // BackupForInput starts at its DefaultValue, PortIndex.Invalid, which is left out on
            // write, so a missing field reads back as not a backup.
            BackupForInput = PortIndex.Invalid;
        }

        [JsonIgnore]
        public bool IsBackup
        {
            // A port is a backup once BackupForInput names any port other than Invalid.
            get { return BackupForInput != PortIndex.Invalid; }
        }

        [ProtoMember(1)]
        public int BaudRate { get; set; }

        [ProtoMember(2)]
        public string ExcludeFilter { get; set; }

        [ProtoMember(3)]
        public string IncludeFilter { get; set; }

        [ProtoMember(4)]
        [DefaultValue(unchecked((uint)-1))]
        public uint OutputMask { get; set; }

        [ProtoMember(5)]
        public string Label { get; set; }

        [ProtoMember(6)]
        [DefaultValue(PortIndex.Invalid)]
        public PortIndex BackupForInput { get; set; }

        /// <summary>
        /// IsRequired makes the timeout always serialized, so a stored 0 isn't lost and replaced by
        /// the constructor's 3000 on read.
        /// </summary>
        [ProtoMember(7, IsRequired = true)]
        public int ActivityTimeoutMilliseconds { get; set; }

        [ProtoMember(8)]
        public string PrinterOutputFormat { get; set; }

        [ProtoMember(9)]
        public int PrinterTriggerInput { get; set; }

        [ProtoMember(10)]
        public int PrinterEnableInput { get; set; }

        [ProtoMember(11)]
        public int PrinterAutoPrintIntervalSeconds { get; set; }
    }
}
