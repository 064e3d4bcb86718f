/*
 * Values 0 to 6 naming auxiliary I/O lines, with SpiCsn as 6.
 */
namespace nHubLib
{
    public enum AuxIoBit : int
    {
        AuxIo0 = 0,
        AuxIo1 = 1,
        AuxIo2 = 2,
        AuxIo3 = 3,
        AuxIo4 = 4,
        AuxIo5 = 5,
        SpiCsn = 6,
    }
}
