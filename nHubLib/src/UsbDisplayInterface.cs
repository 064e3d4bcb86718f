using nHubLib.Firmware;
using nHubLib.Utilities;

namespace nHubLib
{
    /// <summary>
    /// This is created by the LIBRARY user, because it refers to a specific nHub
    /// </summary>
    public sealed class UsbDisplayInterface : DisplayInterfaceBase
    {
        readonly nHubDevice _nHub;

        public UsbDisplayInterface(nHubDevice nHub)
        {
            _nHub = nHub;
        }

        /// <summary>
        /// No reply is read back; the returned sentence is empty, so the base class's reply check
        /// never matches and the cached input values stay unchanged.
        /// </summary>
        protected override NmeaSentence SendPacketAndWaitForReply(byte[] txPacket)
        {
            SendPacketWithoutReply(txPacket);
            return new NmeaSentence('$', "");
        }

        protected override void SendPacketWithoutReply(byte[] txPacket)
        {
            // Every packet goes to the hub's Display port index.
            _nHub.TransmitData(PortIndex.Display, txPacket);
        }
    }
}
