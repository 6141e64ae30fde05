/*
 * DateTime helpers that retag the Kind without shifting the time, a date formatter for display,
 * and a string-to-stream converter.
 */
using System;
using System.IO;

namespace Tortenix.Core.Utils
{
    public static class Extensions
    {
        public static DateTime ToUtc(this DateTime date)
        {
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }

        public static DateTime ToLocal(this DateTime date)
        {
            return DateTime.SpecifyKind(date, DateTimeKind.Local);
        }

        /// <summary>
        /// Formats with the current culture's short date pattern ("d"); DateTime.MinValue and
        /// Constants.DefaultDate both give "".
        /// </summary>
        public static string ToDisplayString(this DateTime date)
        {
            var dateString = date.ToUtc().ToString("d");
            if (date.Equals(DateTime.MinValue) || date.Equals(Constants.DefaultDate))
            {
                dateString = "";
            }
            return dateString;
        }

        /// <summary>
        /// Flush moves the writer's buffered text into the MemoryStream, and resetting Position to
        /// 0 lets the caller read it from the start.
        /// </summary>
        public static System.IO.Stream GetStream(this string s)
        {
            var stream = new System.IO.MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
