/*
 * Snapshot of device identity, firmware and hardware versions, digital inputs, IMU accelerometer,
 * gyro and temperature readings, boot status and IMEI; copying it copies every field.
 */
namespace nHubLib;

public struct SystemStatus
{
	public int firmwareVersion;
	public int hardwareVersion;

	public int digitalInputs;

	public int uniqueId0;
	public int uniqueId1;
	public int uniqueId2;
	public int uniqueId3;
	public System.UInt64 appId0;
	public System.UInt64 appId1;
	public System.UInt64 isoName;

	public float accelX;
	public float accelY;
	public float accelZ;

	public float gyroA;
	public float gyroB;
	public float gyroC;

	public float imuTemperature;

	public int mcuBootStatus;

	public System.UInt64 imei;
}
