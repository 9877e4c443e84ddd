using System;

namespace NorleRio
{
    public static class libFuncs
    {
        const Int64 JULDT_OFFSET = 20000000;

#region date conversions

        // additions for absoluactly gigantic file names
        public static Int64 DateToJulian(DateTime pDate) {
            // Counts from 1 January of the most recent even year, so codes cycle every two years;
            // the offset keeps every code at eight digits or more.
            int y = pDate.Year; y -= (y % 2);
            // Whole seconds only; e.g. 1 January of an even year at 00:00:10 gives 20000010.
            return (Int64)Math.Truncate((pDate - new DateTime(y, 1, 1, 0, 0, 0)).TotalSeconds) + JULDT_OFFSET;
        }

        public static DateTime JulianToDate(Int64 jul) {
            // convert Julian to datetime to calc year
            TimeSpan timespan = TimeSpan.FromSeconds(jul - JULDT_OFFSET);
            // The year base comes from the clock at decode time, so a code only decodes right
            // within the two-year cycle it was made in.
            int y = DateTime.Now.Year;
            int e = y % 2;  y -= e;
            int d = 365;
            if (DateTime.IsLeapYear(y)) d++;
            // A span longer than one year, decoded in the first year of a cycle, is taken to
            // belong to the previous cycle.
            if (timespan.TotalDays > d && e == 0) y -= 2;  // leap year wrap
            return new DateTime(y, 1, 1).AddSeconds(timespan.TotalSeconds);
        }

        // julian based on date from 2000
        public static Int64 oDateToJulian(DateTime pDate) {
            // Seconds since 31 December 1999, so 1 January 2000 at midnight gives 86400; earlier
            // dates give negative values.
            return (Int64)Math.Truncate((pDate - new DateTime(1999, 12, 31)).TotalSeconds);
        }

        public static DateTime oJulianToDate(Int64 jul) {
            return new DateTime(1999, 12, 31).AddSeconds(jul);
        }

        // julian days from 1 starting with a digit from the current decade.
        // The year of the date
        // A four digit number that has the last 'year' digit then day number.
        public static int sDateToJulian(DateTime dt) {
            // Last digit of the year times 1000 plus day of year, e.g. 5 February 2024 gives 4036.
            return (dt.Year % 10) * 1000 + dt.DayOfYear;
        }

        public static DateTime sJulianToDate(int j) {
            int y = j/1000;
            // A year digit above the current one is taken as the previous decade, so codes decode
            // only within the last ten years.
            if (y > DateTime.Now.Date.Year % 10)
                y -= 10;
            DateTime now = (DateTime.Now.Date).AddYears(-(DateTime.Now.Date.Year % 10 - y));
			now = new DateTime(now.Year, 1, 1);
            return now.AddDays(j % 1000 - 1);
        }

        // try 2
        public static int ssDateToJulian(DateTime dt) {
            // Even years keep day 1 to 366, odd years give 401 to 766; only the year's parity is
            // stored.
            int doy = dt.DayOfYear;
            // using the year cycle of the current generation
            if (dt.Year % 2 == 1)
                doy += 400;
            return doy;
        }

        public static DateTime ssJulianToDate(int j) {
            // Decoding assumes the date lies in the current year or the one before, chosen by
            // parity.
            bool next = j >= 400;
            if (next)
                j = j - 400;
            int year;
            year = DateTime.Now.Date.Year;
            if (year % 2 == 1) {
                if(!next) year--;
            } else {
                if (next) year--;
            }
            DateTime start = new DateTime(year, 1, 1);
            return start.AddDays(j - 1);
        }

#endregion

        public static string SetLen(this string s, int l, char fill) {
            // Pads on the left with fill or keeps the rightmost l characters; e.g. ("7", 3, '0')
            // gives "007" and ("12345", 3, ...) gives "345".
            string r = (s.Length < l ? new String(fill, l) + s : s.Substring(s.Length - l));
            return r.Substring(r.Length - l);
        }
    }
}    // end of namespace
