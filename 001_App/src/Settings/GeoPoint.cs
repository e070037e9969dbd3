/*
 * Holds a latitude and longitude in decimal degrees, measures the great-circle distance to another
 * point, and formats the pair as text. ToString and Format both delegate to FormatWithProvider.
 * FormatWithProvider chooses one of three layouts by a StringTable format name. The degree-minute
 * layouts are built from the split produced by ToDegreesMinutes or ToDegreesMinutesSeconds.
 */
using System;
using System.Text;

using App.Resources2;

namespace App.Settings
{
	public class GeoPoint
	{
		private double _latitude;
		private double _longitude;
		public GeoPoint() : this(0.0, 0.0)
		{
		}
		/// <summary>
		/// Longitude comes first in the argument order, unlike the usual latitude-then-longitude
		/// order.
		/// </summary>
		public GeoPoint(double long_, double lat_)
		{
			this._longitude = long_;
			this._latitude = lat_;
		}
		public double Latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				this._latitude = value;
			}
		}
		public double Longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				this._longitude = value;
			}
		}
		/// <summary>
		/// Uses the haversine formula on values converted to radians with π/180. Negating both
		/// longitudes leaves the result unchanged, because only the squared sine of their
		/// difference is used. The angle d is turned back into degrees and multiplied by 111120,
		/// which is 60 × 1852 metres, one nautical mile per arc minute. For example, two points one
		/// degree of latitude apart give 111120 metres.
		/// </summary>
		public double DistanceTo(GeoPoint gps)
		{
			double num = 0.017453292519943295 * -this.Longitude;
			double num2 = 0.017453292519943295 * this.Latitude;
			double num3 = 0.017453292519943295 * -gps.Longitude;
			double num4 = 0.017453292519943295 * gps.Latitude;
			double d = 2.0 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin((num2 - num4) / 2.0), 2.0) + Math.Cos(num2) * Math.Cos(num4) * Math.Pow(Math.Sin((num - num3) / 2.0), 2.0)));
			return 111120.0 * d / 0.017453292519943295;
		}
		/// <summary>
		/// Splits the absolute values, with the sign carried in north or east; zero counts as north
		/// or east. For example, latitude -12.5 gives 12 degrees, 30.0 minutes and north false.
		/// </summary>
		internal void ToDegreesMinutes(out int lat_d, out double lat_m, out bool north, out int lon_d, out double lon_m, out bool east)
		{
			north = (this.Latitude >= 0.0);
			double num = Math.Abs(this.Latitude);
			lat_d = (int)Math.Floor(num);
			lat_m = (num - (double)lat_d) * 60.0;
			east = (this.Longitude >= 0.0);
			double num2 = Math.Abs(this.Longitude);
			lon_d = (int)Math.Floor(num2);
			lon_m = (num2 - (double)lon_d) * 60.0;
		}
		/// <summary>
		/// For example, 12.5125 leaves 0.5125 after the whole degrees. Multiplied by 60 that is
		/// 30.75, giving 30 minutes, and the remaining 0.75 × 60 gives 45 seconds.
		/// </summary>
		internal void ToDegreesMinutesSeconds(out int lat_d, out int lat_m, out double lat_s, out bool north, out int lon_d, out int lon_m, out double lon_s, out bool east)
		{
			north = (this.Latitude >= 0.0);
			double num = Math.Abs(this.Latitude);
			lat_d = (int)Math.Floor(num);
			num -= (double)lat_d;
			lat_m = (int)Math.Floor(num * 60.0);
			lat_s = (num * 60.0 - (double)lat_m) * 60.0;
			east = (this.Longitude >= 0.0);
			double num2 = Math.Abs(this.Longitude);
			lon_d = (int)Math.Floor(num2);
			num2 -= (double)lon_d;
			lon_m = (int)Math.Floor(num2 * 60.0);
			lon_s = (num2 * 60.0 - (double)lon_m) * 60.0;
		}
		public override string ToString()
		{
			return this.Format(null);
		}
		public string Format(string format)
		{
			return this.FormatWithProvider(format, null);
		}
		/// <summary>
		/// A null or empty format falls back to the default name, and the name is upper-cased
		/// before comparison. An unrecognised name throws ArgumentException. In the default layout,
		/// exactly 0 gets the negative suffix because the test is &gt; 0. The other two layouts use
		/// &gt;= 0 and give it the positive suffix.
		/// </summary>
		public string FormatWithProvider(string format, IFormatProvider provider)
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (string.IsNullOrEmpty(format))
			{
				format = StringTable.DefaultFormatName();
			}
			string text = format.ToUpper();
			if (text == StringTable.DefaultFormatName())
			{
				stringBuilder.AppendFormat(provider, StringTable.LatitudeDecimalFormat(), new object[]
				{
					Math.Abs(this.Latitude),
					(this.Latitude > 0.0) ? StringTable.PositiveLatitudeSuffix() : StringTable.NegativeLatitudeSuffix()
				});
				stringBuilder.AppendFormat(provider, StringTable.LongitudeDecimalFormat(), new object[]
				{
					Math.Abs(this.Longitude),
					(this.Longitude > 0.0) ? StringTable.PositiveLongitudeSuffix() : StringTable.NegativeLongitudeSuffix()
				});
			}
			else if (text == StringTable.DegreesMinutesFormatName())
			{
				int num;
				double num2;
				bool value;
				int num3;
				double num4;
				bool value2;
				this.ToDegreesMinutes(out num, out num2, out value, out num3, out num4, out value2);
				stringBuilder.AppendFormat(provider, StringTable.LatitudeDmFormat(), new object[]
				{
					num,
					num2,
					value ? StringTable.PositiveLatitudeSuffix() : StringTable.NegativeLatitudeSuffix()
				});
				stringBuilder.AppendFormat(provider, StringTable.LongitudeDmFormat(), new object[]
				{
					num3,
					num4,
					value2 ? StringTable.PositiveLongitudeSuffix() : StringTable.NegativeLongitudeSuffix()
				});
			}
			else if (text == StringTable.DegreesMinutesSecondsFormatName())
			{
				int num;
				int num2;
				double num3;
				bool value;
				int num4;
				int num5;
				double num6;
				bool value2;
				this.ToDegreesMinutesSeconds(out num, out num2, out num3, out value, out num4, out num5, out num6, out value2);
				stringBuilder.AppendFormat(provider, StringTable.LatitudeDmsFormat(), new object[]
				{
					num,
					num2,
					num3,
					value ? StringTable.PositiveLatitudeSuffix() : StringTable.NegativeLatitudeSuffix()
				});
				stringBuilder.AppendFormat(provider, StringTable.LongitudeDmsFormat(), new object[]
				{
					num4,
					num5,
					num6,
					value2 ? StringTable.PositiveLongitudeSuffix() : StringTable.NegativeLongitudeSuffix()
				});
			}
			else
			{
				throw new ArgumentException(StringTable.InvalidFormat());
			}
			return stringBuilder.ToString();
		}
	}
}
