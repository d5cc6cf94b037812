/*
 * Checks that a Unix timestamp converts to local time and that the current timestamp follows the
 * system clock in seconds.
 */
using SolmeRio.Util;
using System;
using Xunit;

namespace SolmeRio.Tests
{
    public class DateTimeConverterTests
    {
        [Fact]
        public void ConvertsBetweenUnixTimestampsAndLocalTime()
        {
            DateTime local = DateTimeConverter.ConvertFromUnixTimestamp(1700000000);

            Assert.Equal(DateTimeKind.Local, local.Kind);
            Assert.Equal(new DateTimeOffset(2023, 11, 14, 22, 13, 20, TimeSpan.Zero).LocalDateTime, local);
            // The helper is read before UtcNow, so the range lets it trail by up to two seconds
            // but never lead.
            Assert.InRange(DateTimeConverter.GetCurrentUnixTimestamp() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 0);
        }
    }
}
