/*
 * Formats the PQL Date and DateTime types as day/month/year text, with DateTime adding
 * hour:minute:second and its time zone ID; null input returns null.
 */
using System;

namespace DoubleClickConnector
{
    public static class Extensions
    {
        public static string EXT_AsQVSourceString(this DFP_201708_PQLEx.Date d)
        {
            if (d == null)
            {
                return null;
            }
            // Fields are not zero-padded, so day 5, month 3, year 2017 gives "5/3/2017".
            return d.day + "/" + d.month + "/" + d.year;
        }

        public static string EXT_AsQVSourceString(this DFP_201708_PQLEx.DateTime d)
        {
            if (d == null)
            {
                return null;
            }
            // A null date becomes empty text in the concatenation, so the result then starts with
            // " - ".
            return d.date.EXT_AsQVSourceString() + " - " + d.hour + ":" + d.minute + ":" + d.second + " (" + d.timeZoneID + ")";
        }
    }
}
