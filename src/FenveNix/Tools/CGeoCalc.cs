using System;
using System.Collections.Generic;
using FenveNix.Tools;

namespace FenveNix.Tools
{
    class CGeoCalc
    {
        private static double MERCATOR_R = 6371e3; // calculation as a sphere for the Mercator projection

        public static double GeodezCrowFlightDistance(double lon1, double lat1, double lon2, double lat2)
        {
            double dLon = lon2 - lon1;
            double dLat = lat2 - lat1;

            // Identical points return 0 before Acos, whose rounded argument could slightly exceed
            // 1 and give NaN.
            if ((dLon == 0) && (dLat == 0))
                return 0;

            double radLat1 = Math.PI * lat1 / 180;
            double radLat2 = Math.PI * lat2 / 180;
            double radLong1 = Math.PI * lon1 / 180;
            double radLong2 = Math.PI * lon2 / 180;

            // Spherical law of cosines; the result is in meters because the radius is.
            // Very close points can round the argument slightly above 1, so it is held at 1.
            double Distance = MERCATOR_R * Math.Acos(Math.Min(1.0, Math.Sin(radLat1) * Math.Sin(radLat2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Cos(radLong2 - radLong1)));

            return Distance;
        }

        public static bool GeodezToMercator(double Longitude, double Latitude, ref long X, ref long Y)
        {
            // this one calculates the Geo ellipsoid as a sphere!
            X = (Int64)(MERCATOR_R * Math.PI * Longitude / 180);
            // This is tan(45° + latitude/2), which approaches zero near -90°.
            double tmp = Math.Tan(Math.PI / 4 + (Math.PI * (Latitude / 360)));
            if (tmp > 0)
                Y = (Int64)(MERCATOR_R * Math.Log(tmp));
            else
                Y = 0;

            // do some checkups for zero values
            return ((Y != 0));
        }

        public static bool MercatorToGeodez(Int64 X, Int64 Y, ref double Longitude, ref double Latitude)
        {
            Longitude = (180 / Math.PI / MERCATOR_R) * X;
            // This inverts to 2·atan(e^(Y/R)) − 90°.
            Latitude = 360 * ((Math.Atan(Math.Exp(Y / MERCATOR_R)) / Math.PI) - 0.25);
            return true;
        }

        public static double GPSPosToGeodez(string nesw, double coordinate)
        {
            // The current culture may print ',' as the separator, which the string overload does
            // not look for. The format gives the string overload the '.' and the two minute digits
            // before it that it needs, also for whole numbers and values below 10.
            return GPSPosToGeodez(nesw, coordinate.ToString("00.0##########").Replace(',', '.'));
        }

        public static double StringToDouble(string Value)
        {
            try
            {
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CurrentCulture;
                System.Globalization.NumberFormatInfo format = (System.Globalization.NumberFormatInfo)provider.NumberFormat.Clone();
                if (format.NumberDecimalSeparator != ".")
                    Value = Value.Replace(".", format.NumberDecimalSeparator);

                return double.Parse(Value, System.Globalization.NumberStyles.Currency);
            }
            catch
            {
                return -1;
            }
        }

        public static double GPSPosToGeodez(string nesw, string coordinate)
        {
            // Calculates a gps coordinate like N004922.9604 or similir into a decimal format

            string sBefore = "";
            string sAfter = "";
            double dCoordinate = 0;

            // The last two digits before the '.' are minutes and everything ahead of them is
            // degrees, so "4922.9604" splits into 49 and 22.9604; the text needs a '.' with at
            // least two characters before it.
            sBefore = coordinate.Substring(0, coordinate.IndexOf('.') - 2);
            sAfter = coordinate.Remove(0, sBefore.Length);
            try
            {
                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CurrentCulture;
                System.Globalization.NumberFormatInfo format = (System.Globalization.NumberFormatInfo)provider.NumberFormat.Clone();
                if (sAfter.Length > 0)
                {
                    if (format.NumberDecimalSeparator != ".")
                        sAfter = sAfter.Replace(".", format.NumberDecimalSeparator);

                    dCoordinate = double.Parse(sAfter, System.Globalization.NumberStyles.Currency);
                }
                else
                    dCoordinate = 0;
            }
            catch
            {
                dCoordinate = 0;
            }

            // Converts minutes to degrees: 49 + 22.9604 / 60 = 49.38267.
            dCoordinate = dCoordinate / 60;

            try
            {
                if (sBefore.Length > 0)
                    dCoordinate = System.Convert.ToInt16(sBefore) + dCoordinate;
                else
                    dCoordinate = 0.0 + dCoordinate;
            }
            catch
            {
                dCoordinate = 0.0 + dCoordinate;
            }
            // Only an exact uppercase "S" or "W" makes the result negative.
            if ((nesw == "S") || (nesw == "W"))
                dCoordinate *= -1;


            return dCoordinate;
        }
    }
}
