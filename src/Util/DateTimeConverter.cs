/*
 * Converts between Unix-epoch seconds and local DateTime values, using the machine's current time
 * zone for the local side.
 */
using System;

namespace SolmeRio.Util
{
    public class DateTimeConverter
    {
        // 將 Unix 時間戳轉換為本機時間
        public static DateTime ConvertFromUnixTimestamp(long unixTimestamp)
        {
            DateTime unixEpochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return unixEpochUtc.AddSeconds(unixTimestamp).ToLocalTime();
        }

        // 取得當前時間的 Unix 時間戳
        public static long GetCurrentUnixTimestamp()
        {
            // DateTime.Now has Local kind, so the offset carries the zone offset and the result
            // counts whole seconds since the UTC epoch, with fractions dropped.
            return new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds();
        }
    }
}
