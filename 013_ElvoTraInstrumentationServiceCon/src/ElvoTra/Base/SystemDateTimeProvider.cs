/*
 * Supplies the current local time through IDateTimeProvider by returning DateTime.Now.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class SystemDateTimeProvider : IDateTimeProvider
    {
        public DateTime GetDateTime()
        {
            return DateTime.Now;
        }
    }
}
