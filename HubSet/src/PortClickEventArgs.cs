/*
 * Event argument types that carry a clicked port index with the Ctrl key state, or a clicked relay
 * number.
 */
using System;
using nHubLib;

namespace HubSet
{
    public class PortClickEventArgs : EventArgs
    {
        public PortIndex PortIndex { get; init; }
        public bool CtrlPressed { get; init; }
    }

    public class RelayClickEventArgs : EventArgs
    {
        public int RelayNumber { get; set; }
    }
}
