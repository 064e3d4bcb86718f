/*
 * Names the NMEA 2000 and ISO/SAE J1939 parameter group numbers the library uses, as unsigned
 * constants to compare against or place into frames. They are grouped loosely by purpose rather
 * than sorted, so search by name before adding one to avoid a duplicate. UInt32 is needed because
 * a PGN can span up to 18 bits.
 */
using System;

namespace nHubLib.NMEA2000.Generation;

public static class Pgn
{
	/// <summary>
	/// 59904 is 0xEA00 and 60928 is 0xEE00; their format byte is below 0xF0, so in a 29-bit CAN
	/// identifier the low byte carries the destination address and is left zero here.
	/// </summary>
	public const UInt32 ISORequest = 59904;
	public const UInt32 ISOAddressClaim = 60928;

	/// <summary>
	/// 126996 is 0x1F014, whose format byte is 0xF0, so it is a broadcast PGN and its low byte is
	/// part of the number.
	/// </summary>
	public const UInt32 ProductInformation = 126996;
	public const UInt32 SimnetParameterSet = 130846;

	public const UInt32 ISOAcknowledgement = 59392;
	/// <summary>
	/// 60160 (0xEB00) and 60416 (0xEC00) are the ISO transport-protocol data and
	/// connection-management PGNs that carry payloads longer than one frame.
	/// </summary>
	public const UInt32 ISO_TP_Data = 60160;
	public const UInt32 ISO_TP_Manage = 60416;
	public const UInt32 ISOCommandedAddress = 65240;
	public const UInt32 EngineElectronicControl2 = 61443;

	public const UInt32 EngineElectronicControl1 = 61444;

	public const UInt32 WPListNameAndPosition = 130074;

	public const UInt32 PgnList = 126464;

	public const UInt32 SystemTime = 126992;
	public const UInt32 HeadingTrackControl = 127237;
	public const UInt32 Rudder = 127245;
	public const UInt32 VesselHeading = 127250;
	public const UInt32 RateOfTurn = 127251;
	public const UInt32 Attitude = 127257;

	public const UInt32 EngineRapidUpdate = 127488;
	public const UInt32 EngineDynamicParameters = 127489;
	public const UInt32 TransmissionParameters = 127493;
	public const UInt32 LoadControllerState = 127500;
	public const UInt32 SwitchBankStatus = 127501;
	public const UInt32 SwitchBankControl = 127502;
	public const UInt32 ACInputStatus = 127503;
	public const UInt32 ACOutputStatus = 127504;
	public const UInt32 FluidLevel = 127505;
	public const UInt32 DCDetailedStatus = 127506;
	public const UInt32 ChargerStatus = 127507;
	public const UInt32 BatteryStatus = 127508;

	public const UInt32 Speed = 128259;

	public const UInt32 WaterDepth = 128267;
	public const UInt32 PositionRapidUpdate = 129025;

	public const UInt32 CogSogRapidUpdate = 129026;

	public const UInt32 GnssPosition = 129029;
	public const UInt32 AISClassAPosition = 129038;
	public const UInt32 AISClassBPosition = 129039;
	public const UInt32 AISClassBExtendedPosition = 129040;
	public const UInt32 AISClassAShipStatic = 129794;

	public const UInt32 AISAidToNavigation = 129041;

	public const UInt32 WindData = 130306;

	public const UInt32 Temperature = 130312;
	public const UInt32 Humidity = 130313;
	public const UInt32 ActualPressure = 130314;
	public const UInt32 TemperatureExtended = 130316;

	/// <summary>
	/// These four lie in 0xFF40 to 0xFF45, inside the single-frame proprietary range 0xFF00 to
	/// 0xFFFF, so their contents are defined by the manufacturer rather than the public PGN tables.
	/// </summary>
	public const UInt32 VolvoEngineStatus = 65349;
	public const UInt32 VolvoModeControl = 65344;
	public const UInt32 VolvoPropulsionControl = 65345;
	public const UInt32 VolvoSteeringControl = 65346;

	public const UInt32 Heartbeat = 126993;
	public const UInt32 ConfigurationInformation = 126998;
	public const UInt32 RequestGroupFunction = 126208;
}
