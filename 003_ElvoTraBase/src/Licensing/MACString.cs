/*
 * Holds a MAC address string accepted only as six colon-separated pairs of uppercase hex digits,
 * e.g. "0A:1B:2C:3D:4E:5F"; lowercase letters or dashes throw ArgumentException.
 */
using System;
using System.Text.RegularExpressions;

namespace ElvoTra.Base.Licensing
{
	public class MACString
	{
		public readonly string Mac;

		public MACString(string aMac)
		{
			var regExPatternString = "^[0-9A-F]{2}:[0-9A-F]{2}:[0-9A-F]{2}:[0-9A-F]{2}:[0-9A-F]{2}:[0-9A-F]{2}$";
			if (!Regex.IsMatch(aMac, regExPatternString))
			{
				throw new ArgumentException("\"" + aMac + "\" is not a valid mac address string. Expecting Hex Numbers in format XX:XX:XX:XX:XX");
			}
			Mac = aMac;
		}
	}
}
