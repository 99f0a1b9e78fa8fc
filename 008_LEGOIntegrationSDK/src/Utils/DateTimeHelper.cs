/*
 * Parses a date string with en-US rules, month before day, whatever the device culture. It then
 * marks the result Local without shifting its ticks.
 */
using System;
using System.Globalization;

namespace LEGO.IntegrationSDK.Utils
{
    public static class DateTimeHelper
    {
        public static DateTime GetDatetimeonCurrentCulture(string dateTimeString)
        {
            var calc = new CultureInfo("en-US");
            var dateTime = DateTime.Parse(dateTimeString, calc);
            return new DateTime(dateTime.Ticks, DateTimeKind.Local);
        }
    }
}
