/*
 * Rounds times down to fixed intervals of Constants.PeriodIntervalInMinutes minutes and formats
 * them. It gives the interval start as a DateTime or an HH:mm string, optionally prefixed N or D
 * by whether the hour is before 6, and steps to the previous or next interval.
 */
using System;
using Brarovo.Front.Api.IxleMex.Common;

namespace Brarovo.Front.Api.IxleMex.Domain.Extensions
{
    public static class DateTimeExtensions
    {
        private static int hoursBiginDay = 6;
        public static string ToStartIntervalString(this DateTime dateTime)
        {
            var hour = dateTime.Hour.ToString("D2");
            // Integer division floors the minute to its interval start; for a 15-minute interval,
            // 10:37 gives 37/15*15 = 30, so "10:30".
            var minuteString = ((dateTime.Minute / Constants.PeriodIntervalInMinutes) * Constants.PeriodIntervalInMinutes).ToString("D2");
            return hour + ":" + minuteString;
        }

        public static string ToIikoDnTimeString(this DateTime dateTime)
        {
            // Hours 0 to 5 get prefix N and 6 to 23 get D, so 05:59 gives N and 06:00 gives D.
            var period = dateTime.Hour < hoursBiginDay ? "N" : "D"; 
            return period + dateTime.ToStartIntervalString();
        }
        
        public static string ToIntervalString(this DateTime dateTime)
        {
            var hour = dateTime.Hour.ToString("D2");
            // Unlike ToStartIntervalString, the minute is printed as is and not rounded down.
            var minuteString = (dateTime.Minute).ToString("D2");
            return hour + ":" + minuteString;
        }

        public static DateTime ToStartInterval(this DateTime dateTime)
        {
            int minute = (dateTime.Minute / Constants.PeriodIntervalInMinutes) * Constants.PeriodIntervalInMinutes;
            // Seconds and milliseconds are dropped, and the new DateTime has Unspecified kind
            // whatever the input kind was.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, minute, 0);
        }

        public static DateTime GetPrevInterval(this DateTime interval)
        {
            return interval.AddMinutes(-Constants.PeriodIntervalInMinutes);
        }

        public static DateTime GetNextInterval(this DateTime interval)
        {
            return interval.AddMinutes(Constants.PeriodIntervalInMinutes);
        }
    }
}
