/*
 * Plain mutable holder for the accuracy, altitude, latitude and longitude of a position.
 */
namespace Ixtarex.CaptainPlanet
{
	public class GeoLocation
	{
		public double accuracy;
		public double altitude;
		public double latitude;
		public double longitude;
	}
}
