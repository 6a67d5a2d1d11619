/*
 * Represents a camera number restricted to 1, 2 or 3. It can be built directly or mapped from one
 * of three fixed service names, and each static property creates a new instance on every access.
 */
using System;

namespace ElvoTra.SpectroscopyClient
{
    public class CCDNumber
    {
        public CCDNumber(int aNumber)
        {
            Number = aNumber;

            // Number is assigned before this check, but an out-of-range value still throws, so no
            // instance holding it is ever returned.
            if (aNumber < 1 || aNumber > 3)
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        public static CCDNumber One => new CCDNumber(1);

        public static CCDNumber Two => new CCDNumber(2);

        public static CCDNumber Three => new CCDNumber(3);

        public static CCDNumber FromServiceName(string aServiceName)
        {
            switch (aServiceName)
            {
                case "SpectralCamera1":
                    return One;
                case "SpectralCamera2":
                    return Two;
                case "SpectralCamera3":
                    return Three;
                // Any other name, including null, throws instead of returning a default number.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public int Number
        {
            get;
        }
    }
}
