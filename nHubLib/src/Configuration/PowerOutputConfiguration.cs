/*
 * Protobuf contract for one power output's default state, current limit and label; field numbers
 * skip 3 and 4.
 */
using ProtoBuf;

namespace nHubLib.Configuration
{
    [ProtoContract]
    public class PowerOutputConfiguration
    {
        [ProtoMember(1)]
        public bool DefaultOn { get; set; }

        [ProtoMember(2)]
        public int CurrentLimitTenths { get; set; }

        [ProtoMember(5)]
        public string Label { get; set; }
    }
}
