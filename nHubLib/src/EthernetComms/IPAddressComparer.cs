/*
 * Orders IP addresses: null first, then by address byte length, then by unsigned byte-wise
 * comparison.
 */
using System.Net;

namespace nHubLib.EthernetComms;

internal sealed class IPAddressComparer : IComparer<IPAddress>
{
    public int Compare(IPAddress? x, IPAddress? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (x is null)
        {
            return -1;
        }

        if (y is null)
        {
            return 1;
        }

        var left = x.GetAddressBytes();
        var right = y.GetAddressBytes();

        // Length decides first, so every 4-byte IPv4 address sorts before any 16-byte IPv6
        // address.
        var lengthComparison = left.Length.CompareTo(right.Length);
        if (lengthComparison != 0)
        {
            return lengthComparison;
        }

        return left.AsSpan().SequenceCompareTo(right);
    }
}
