/*
 * Encodes engine, rudder and transmission readings into NMEA 2000 frames through N2K. Small
 * private writers scale each physical value to a fixed-point integer and write it little-endian
 * into a body span. The single-frame generators fill an 8-byte header body. The dynamic-parameters
 * generators build a 26-byte body and split it with N2K.MakeFastPacketSequence. Where a writer
 * accepts NaN, it writes the maximum of its integer type in place of a value.
 */
using System.Buffers.Binary;


namespace nHubLib.NMEA2000.Generation;

public class N2KEngine
{
    private static void Write_DF18_FlowRate(Span<byte> destination, double litresPerHour)
    {
        // One unit is 0.1 L/h: 12.7 L/h is written as 127.
        BinaryPrimitives.WriteInt16LittleEndian(destination,
                                                double.IsNaN(litresPerHour)
                                                    ? short.MaxValue
                                                    : (short)(litresPerHour * 10));
    }

    /// <summary>
    /// Computes bar × 100, so 2.5 bar is written as 250. Fractions below 0.01 bar are truncated.
    /// </summary>
    private static void Write_DF29_Pressure(Span<byte> destination, double pressureBar)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(destination,
                                                 double.IsNaN(pressureBar) ? ushort.MaxValue : (ushort)((pressureBar * 10000) / 100));
    }

    /// <summary>
    /// Computes bar × 1000, so 3.2 bar is written as 3200.
    /// </summary>
    private static void Write_DF47_Pressure(Span<byte> destination, double pressureBar)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(destination,
                                                 double.IsNaN(pressureBar) ? ushort.MaxValue : (ushort)((pressureBar * 100000) / 100));
    }

    /// <summary>
    /// Converts Celsius to kelvin in 0.1 K steps. For example, 20 °C gives 293.15 × 10 = 2931.5,
    /// which is truncated to 2931.
    /// </summary>
    private static void Write_DF38_Temperature(Span<byte> destination, double value)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(destination,
                                                 double.IsNaN(value) ? ushort.MaxValue : (ushort)((value + 273.15) * 10));
    }

    /// <summary>
    /// Converts Celsius to kelvin in 0.01 K steps, so 85 °C is written as 35815.
    /// </summary>
    private static void Write_DF39_Temperature(Span<byte> destination, double value)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(destination,
                                                 double.IsNaN(value) ? ushort.MaxValue : (ushort)((value + 273.15) * 100));
    }

    /// <summary>
    /// Writes whole seconds and drops any fraction; 1.5 hours is written as 5400.
    /// </summary>
    private static void Write_DF67_Time(Span<byte> destination, TimeSpan time)
    {
        BinaryPrimitives.WriteUInt32LittleEndian(destination, (uint)time.TotalSeconds);
    }

    /// <summary>
    /// Uses 0.01 V steps, so 13.5 V is written as 1350.
    /// </summary>
    private static void Write_DF42_VoltageHigh(Span<byte> destination, double value)
    {
        BinaryPrimitives.WriteInt16LittleEndian(destination,
                                                double.IsNaN(value) ? short.MaxValue : (short)(value * 100));
    }

    /// <summary>
    /// Uses 0.0001 V steps, so 0.5 V is written as 5000.
    /// </summary>
    private static void Write_DF43_VoltageLow(Span<byte> destination, double value)
    {
        BinaryPrimitives.WriteInt16LittleEndian(destination,
                                                double.IsNaN(value) ? short.MaxValue : (short)(value * 10000));
    }

    private static double Deg2Rad(double angle) => Math.PI * angle / 180.0;

    /// <summary>
    /// Converts degrees to radians in 0.0001 rad steps. For example, 90° gives 1.5708 rad × 10000 =
    /// 15707.96, which is truncated to 15707.
    /// </summary>
    private static void Write_DF04_AngleSigned(Span<byte> destination, double value)
    {
        BinaryPrimitives.WriteInt16LittleEndian(destination,
                                                double.IsNaN(value) ? short.MaxValue : (short)(Deg2Rad(value) * 10000));
    }

    // All engine parameters
    public static IEnumerable<byte[]> GenerateRapidUpdate(byte sourceAddress, byte instance, float rpm, float boostPa, byte trimPercentage)
    {
        // Body bytes 6-7 are not written and keep the header's 0xff padding. The frame is built
        // only when the result is enumerated.
        var packet = N2K.MakeSingleFramePacketHeader(6, sourceAddress, Pgn.EngineRapidUpdate, 8);
        var body = packet.AsSpan(8);
        body[0] = instance;
        // RPM is in 0.25 rpm steps and boost in 100 Pa steps; the casts wrap for values out of
        // range.
        BinaryPrimitives.WriteUInt16LittleEndian(body[1..], (ushort)(rpm * 4));
        BinaryPrimitives.WriteUInt16LittleEndian(body[3..], (ushort)(boostPa / 100));
        body[5] = trimPercentage;
        yield return packet;
    }

    public static IEnumerable<byte[]> GenerateRudder(byte sourceAddress, byte instance, double rudderAngle)
    {
        // Only the instance and the angle at bytes 4-5 are written; bytes 1-3 and 6-7 stay 0xff.
        var packet = N2K.MakeSingleFramePacketHeader(6, sourceAddress, Pgn.Rudder, 8);
        var body = packet.AsSpan(8);
        body[0] = instance;
        Write_DF04_AngleSigned(body[4..], rudderAngle);
        yield return packet;
    }
    
    // Minimal set
    public static IEnumerable<byte[]> GenerateDynamicParameters(byte sourceAddress, byte instance, double oilPressure, double coolantTemperature)
    {
        // The 0xff fill leaves every field except oil pressure (bytes 1-2) and coolant temperature
        // (bytes 5-6) at the fill value. The 26 bytes go out as four fast-packet frames.
        var body = new byte[26];
        Array.Fill<byte>(body, 0xff);

        body[0] = instance;
        Write_DF47_Pressure(body.AsSpan(1), oilPressure);       // Oil pressure
        Write_DF39_Temperature(body.AsSpan(5), coolantTemperature);   // Coolant Temperature
        return N2K.MakeFastPacketSequence(6, sourceAddress, Pgn.EngineDynamicParameters, body);
    }
    
    // All engine parameters
    public static IEnumerable<byte[]> GenerateDynamicParameters(byte sourceAddress, byte instance, double oilPressure, double oilTemperature,
                                                                double coolantTemperature, double voltage, double fuelRate, TimeSpan hours,
                                                                double coolantPressure, double fuelPressure, ushort flags1, ushort flags2,
                                                                int loadPercentage, int torquePercentage)
    {
        // Fields are placed back to back from byte 1. Engine hours take four bytes at 11-14, and
        // the status words sit at 20-23. Byte 19 is never written and keeps the 0xff fill.
        var body = new byte[26];
        Array.Fill<byte>(body, 0xff);

        body[0] = instance;
        Write_DF47_Pressure(body.AsSpan(1), oilPressure);       // Oil pressure
        Write_DF38_Temperature(body.AsSpan(3), oilTemperature);       // Oil Temperature
        Write_DF39_Temperature(body.AsSpan(5), coolantTemperature);   // Coolant Temperature
        Write_DF42_VoltageHigh(body.AsSpan(7), voltage);              // Ignition Voltage
        Write_DF18_FlowRate(body.AsSpan(9), fuelRate);                // Engine Consumption Rate
        Write_DF67_Time(body.AsSpan(11), hours);              // Engine Hours
        Write_DF47_Pressure(body.AsSpan(15), coolantPressure);        // Coolant Pressure
        Write_DF29_Pressure(body.AsSpan(17), fuelPressure);           // Fuel Pressure
        // The span always has room for two bytes here, so the ignored result is always true.
        BinaryPrimitives.TryWriteUInt16LittleEndian(body.AsSpan(20), flags1);    // Discrete status 1
        BinaryPrimitives.TryWriteUInt16LittleEndian(body.AsSpan(22), flags2);    // Discrete status 2
        // The sbyte cast keeps the two's-complement low byte, so a load of -5 is stored as 0xFB.
        body[24] = (byte)(sbyte)loadPercentage;                      // Load
        body[25] = (byte)(sbyte)torquePercentage;                    // Actual Torque

        return N2K.MakeFastPacketSequence(6, sourceAddress, Pgn.EngineDynamicParameters, body);
    }

    // All transmission information (transmission gear command could be separate as it isn't normally configured)
    public static IEnumerable<byte[]> GenerateTransmissionParameters(byte sourceAddress, byte instance, byte gear, double oilPressure, double oilTemperature)
    {
        // Gear sits in byte 1, oil pressure in bytes 2-3 and oil temperature in bytes 4-5; bytes
        // 6-7 stay 0xff.
        var packet = N2K.MakeSingleFramePacketHeader(6, sourceAddress, Pgn.TransmissionParameters, 8);
        var body = packet.AsSpan(8);

        body[0] = instance;
        body[1] = gear;
        Write_DF47_Pressure(body[2..], oilPressure);
        Write_DF39_Temperature(body[4..], oilTemperature);
        yield return packet;
    }
}
