/*
 * Interface supplying a DateTime through GetDateTime, leaving it to implementations which time is
 * returned.
 */
using System;

namespace ElvoTra.Base
{
    public interface IDateTimeProvider
    {
        DateTime GetDateTime();
    }
}
