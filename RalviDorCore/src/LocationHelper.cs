/*
 * Compares positions stored as integers scaled by LocationFactor: it divides them back to degrees
 * and measures the great-circle distance in kilometres by the spherical law of cosines, so two
 * points count as the same when they lie within Accuracy kilometres.
 */
using System;

namespace RalviDor.Core
{
	public static class LocationHelper
	{
		public const int EarthRadius = 6371;
		public const int Accuracy = 2;
		/// <summary>
		/// Divides stored coordinates into degrees; for example 52000000 becomes 52.0.
		/// </summary>
		public const int LocationFactor = 1000000;

		public static bool SameLocations(int lat1, int lon1, int lat2, int lon2)
		{
			return SameLocations (lat1, lon1, lat2, lon2, Accuracy);
		}

		public static bool SameLocations(int lat1, int lon1, int lat2, int lon2, int accuracy)
		{
			return DistanceBetweenPlaces(lat1 / (double)LocationFactor, lon1 / (double)LocationFactor, lat2 / (double)LocationFactor, lon2  / (double)LocationFactor) <= accuracy; 
		}

		public static double DistanceBetweenPlaces(double lat1, double lon1, double lat2, double lon2)
		{
			double sindLat1 = Math.Sin(Radians(lat1));
			double sindLat2 = Math.Sin(Radians(lat2));
			double cosdLat1 = Math.Cos(Radians(lat1));
			double cosdLat2 = Math.Cos(Radians(lat2));
			double cosdLon = Math.Cos(Radians(lon1) - Radians(lon2));
			// Math.Min clamps the cosine at 1 so rounding on identical points cannot push it above
			// 1 and make Acos return NaN.
			double ld = Math.Acos(Math.Min(1, sindLat1 * sindLat2 + cosdLat1 * cosdLat2 * cosdLon));
			return EarthRadius * ld;
		}

		public static double Radians(double x)
		{
			return x * Math.PI / 180;
		}
	}
}
