/*
 * Holds the dead-reckoning application's settings, a log threshold and a fixed table of
 * RPM-to-speed pairs, and converts them to and from one binary block. MakeBinary writes the
 * signature, then the total length, then the threshold, then every SpeedMap pair. The byte-array
 * constructor reads the same layout back, and keeps its defaults when the block is short, has the
 * wrong signature or states a different length. ImportSpeedMap fills the table from an unsorted
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using nHubLib;
using nHubLib.NMEA2000.Generation;

namespace FirmwareRepository.Applications.DeadReckon;

public struct MapEntry
{
    public int   Rpm        { get; set; }   
    public float SpeedKnots { get; set; }

    /// <summary>
    /// Zero and EndStop both fail this test, because the range excludes 0 and also excludes 10000
    /// itself.
    /// </summary>
    public bool IsValid => (Rpm > 0) && (Rpm < EndStop.Rpm);
    
    public static MapEntry Zero    => _zero;
    public static MapEntry EndStop { get; } = new MapEntry() { Rpm = 10000, SpeedKnots = 100f };
    
    private static readonly MapEntry _zero = new();
}

public class DeadReckonConfig
{
    private const int AppConfigSignature = 0x45678135;

    public const int NumberOfMapEntries = 50;
    public float LogThreshold { get; set; }
    public MapEntry[] SpeedMap { get; set; } = new MapEntry[NumberOfMapEntries];

    public DeadReckonConfig()
    {
    }
    
    public DeadReckonConfig(byte[] configBinary)
    {
        // Any early return leaves LogThreshold at 0 and all fifty SpeedMap entries at their zero
        // defaults.
        if (configBinary == null || configBinary.Length < 8)
            return;

        using var ms = new MemoryStream(configBinary);
        using var br = new BinaryReader(ms);
         
        var signature = br.ReadInt32();
        if (signature != AppConfigSignature)
            return;
            
        var bytes = br.ReadInt32();
        if(bytes != configBinary.Length)
            return;

        LogThreshold = br.ReadSingle();
        for (var i = 0; i < SpeedMap.Length; i++)
            SpeedMap[i] = new MapEntry() { Rpm = br.ReadInt32(), SpeedKnots = br.ReadSingle() };
    }

    public byte[] MakeBinary()
    {
        using var ms = new MemoryStream();

        using var bw = new BinaryWriter(ms);

        bw.Write(AppConfigSignature);
        bw.Write(ExpectedLength);
        bw.Write(LogThreshold);

        foreach (var entry in SpeedMap)
        {
            bw.Write(entry.Rpm);
            bw.Write(entry.SpeedKnots);
        }
        
        var result = ms.ToArray();
        // SpeedMap has a public setter, so an array of any length other than fifty produces a
        // different total and ends here with an exception.
        if (result.Length != ExpectedLength)
            throw new InvalidOperationException("Length mismatch in config build");
            
        return result;
    }
    
    /// <summary>
    /// 4 bytes of signature, 4 of length and 4 of threshold, plus 50 pairs of 8 bytes each, make
    /// 412.
    /// </summary>
    private static int ExpectedLength => 412;
    
    public void ImportSpeedMap(IEnumerable<MapEntry> speedTable)
    {
        // Sort the values by RPM and place them from slot 1 onwards, followed by the end stop if there is room
        var elements = speedTable.OrderBy(static s => s.Rpm).ToList();
        // Slot 0 is never written here. Three entries land in slots 1 to 3 with EndStop in slot 4,
        // while 49 or more fill the table and leave no room for an end stop.
        var count    = 1;
        foreach (var e in elements)
        {
            if (count < SpeedMap.Length)  
                SpeedMap[count++] = e;
        }
        if (count < SpeedMap.Length)
            SpeedMap[count] = MapEntry.EndStop;
    }
}
