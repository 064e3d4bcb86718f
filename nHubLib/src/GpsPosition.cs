using System.Diagnostics;
using System.Globalization;

namespace nHubLib;

/// <summary>
/// A position in signed decimal degrees, north and east positive.
/// </summary>
public class GpsPosition
{
	public GpsPosition(double latitude, double longitude)
	{
		Latitude = latitude;
		Longitude = longitude;
	}

	/// <summary>
	/// Reads the four fields "ddmm.mmm,N,dddmm.mmm,E" from token latitudeOffset on; a missing or
	/// empty field throws.
	/// </summary>
	public GpsPosition(NmeaSentence sentence, int latitudeOffset)
		: this(FromNmea(sentence.Token(latitudeOffset), sentence.Token(latitudeOffset + 1), "S"),
			FromNmea(sentence.Token(latitudeOffset + 2), sentence.Token(latitudeOffset + 3), "W"))
	{
	}

	public double Latitude { get; }

	public double Longitude { get; }

	/// <summary>
	/// The four NMEA fields, e.g. "5048.350,N,00106.462,W".
	/// </summary>
	public string NmeaLatLong =>
		$"{NmeaSentence.FormatLatitude(Math.Abs(Latitude))},{(Latitude < 0 ? 'S' : 'N')},{NmeaSentence.FormatLongitude(Math.Abs(Longitude))},{(Longitude < 0 ? 'W' : 'E')}";

	public void LaunchGoogleMaps()
	{
		Process.Start(new ProcessStartInfo($"https://www.google.com/maps?q={this}") { UseShellExecute = true });
	}

	public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"{Latitude:F5},{Longitude:F5}");

	private static double FromNmea(string degreesMinutes, string hemisphere, string negativeHemisphere)
	{
		var value = double.Parse(degreesMinutes, CultureInfo.InvariantCulture);
		var degrees = Math.Floor(value / 100);
		var result = degrees + (value - degrees * 100) / 60;
		return hemisphere == negativeHemisphere ? -result : result;
	}
}
