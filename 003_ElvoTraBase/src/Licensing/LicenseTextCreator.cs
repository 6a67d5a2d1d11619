/*
 * Builds a plain license text of newline-separated Key=Value lines from a caption, IDs, dates, a
 * system serial, a binding, MAC addresses and features. Create first runs three guard checks that
 * throw ArgumentException. It then writes "Unlimited" for each null date and adds the optional
 * lines only when their inputs are given. Features and MAC addresses are numbered from zero, and
 * the final concatenation fixes the order of the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
	public static class LicenseTextCreator
	{
		public static string Create(string aCaption, int aLicenseID, int aServiceID, DateTime? aUpgradeDate, DateTime? aExpireDate,
		 string aSystemSerial, int? aExpireAfterDays, string aBinding, IEnumerable<string> aFeatures, IEnumerable<string> aMacAddresses)
		{
			// The guards run before any text is built, so invalid input yields no partial text;
			// aFeatures is enumerated by each guard and again by the feature loop.
			throwIfNoFeatures(aFeatures);
			throwIfMacBindingButNoMacAddressFound(aBinding, aMacAddresses);
			throwIfElvoTraControLicenseButNoSerialNumberFound(aSystemSerial, aFeatures);

			var upgradeDateString = "Unlimited";
			var expireDateString = "Unlimited";
			if (aUpgradeDate != null)
			{
				upgradeDateString = LicenseEntryHelper.ElvoTraDateTimeToDateString(aUpgradeDate.Value);
			}
			if (aExpireDate != null)
			{
				expireDateString = LicenseEntryHelper.ElvoTraDateTimeToDateString(aExpireDate.Value);
			}
			var expireAfterDaysString = "";
			var autoDeleteString = "";
			// ExpireAfterDays and AutoDelete are always written together, e.g. 30 gives
			// "ExpireAfterDays=30\nAutoDelete=true\n"; with null neither line appears.
			if (aExpireAfterDays != null)
			{
				expireAfterDaysString = "ExpireAfterDays=" + aExpireAfterDays.Value + "\n";
				autoDeleteString = "AutoDelete=true\n";
			}

			var systemSerialString = "";
			// A null serial omits the SystemID line entirely, while a whitespace-only serial is
			// trimmed to an empty value.
			if (aSystemSerial != null)
			{
				systemSerialString = "SystemID=" + aSystemSerial.Trim() + "\n";
			}
			var featureString = "";
			var featureCounter = 0;
			foreach (var feature in aFeatures)
			{
				// Each feature is trimmed and indexed by position, e.g. features "A" and " B" give
				// "Feature0=A\nFeature1=B\n".
				featureString += "Feature" + featureCounter + "=" + feature.Trim() + "\n";
				featureCounter++;
			}
			var mactString = "";
			if (aMacAddresses != null)
			{
				var macCounter = 0;
				foreach (var mac in aMacAddresses)
				{
					mactString += "Mac" + macCounter + "=" + mac.Trim() + "\n";
					macCounter++;
				}
			}

			// aCaption and aBinding must be non-null here because Trim is called on them.
			return "LicenseVersion=1" + "\n" +
			 "Caption=" + aCaption.Trim() + "\n" +
			 "UpgradeDate=" + upgradeDateString + "\n" +
			 "ExpireDate=" + expireDateString + "\n" +
			 "LicenseID=" + aLicenseID + "\n" +
			 "ServiceID=" + aServiceID + "\n" +
			 systemSerialString +
			 "Binding=" + aBinding.Trim() + "\n" +
			 mactString +
			 expireAfterDaysString +
			 autoDeleteString +
			 featureString;
		}

		private static void throwIfElvoTraControLicenseButNoSerialNumberFound(string aSystemSerial, IEnumerable<string> aFeatures)
		{
			// Only the exact feature name "ElvoTraControl" needs a serial; the match is
			// case-sensitive.
			if (aFeatures.Any(aFeature => aFeature == "ElvoTraControl") && string.IsNullOrWhiteSpace(aSystemSerial))
			{
				throw new ArgumentException("SystemID (" + aSystemSerial + ") not set or SerialNumber is empty!");
			}
		}

		private static void throwIfMacBindingButNoMacAddressFound(string aBinding, IEnumerable<string> aMacAddresses)
		{
			// The binding is compared untrimmed and case-sensitively, so only exactly "Mac"
			// requires a non-empty address list.
			if (aBinding == "Mac" && (aMacAddresses == null || !aMacAddresses.Any()))
			{
				throw new ArgumentException("No Mac Addresses in Mac List but binding is Mac");
			}
		}

		private static void throwIfNoFeatures(IEnumerable<string> aFeatures)
		{
			// A null aFeatures makes Any throw ArgumentNullException rather than the
			// ArgumentException below.
			if (!aFeatures.Any())
			{
				throw new ArgumentException("No Feature set for License Text");
			}
		}
	}
}
