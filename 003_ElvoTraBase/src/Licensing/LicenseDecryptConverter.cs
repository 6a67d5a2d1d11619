/*
 * Turns an encrypted Base32 license text into a License. decrypt cleans and decrypts the text into
 * key/value content, changeExpireDateIfNecessary may shorten the expiry in that content, and
 * Convert then reads the fields and derives the expired, upgrade and wrong-computer flags. Because
 * the expiry rules run first, ExpireDate, Expired and ExpiresInDays already reflect a shortened
 * date. When the rules report a change, the content is encrypted again with the key used for
 * decrypting, so the License carries the adjusted text instead of the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
  public static class LicenseDecryptConverter
  {
    public static License Convert(string aEncryptedBase32Text, DateTime aInstallDate, DateTime aSoftwareCreateDate, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
    {
      LicenseRawContent xLicenseContent = decrypt(aEncryptedBase32Text);

      // ExpireDate is replaced inside xLicenseContent itself, so both the re-encryption and every
      // read below see the new value; on a false result the input text is kept.
      if (changeExpireDateIfNecessary(xLicenseContent))
        aEncryptedBase32Text = SimpleCrypting.EncryptString(13562992144932716278UL, xLicenseContent.ToLicenseText());

      bool xAutoDelete = xLicenseContent["AutoDelete"].EqualsIgnoreCase("true");
      string xCaption = xLicenseContent["Caption"].Trim();
      string xServiceID = xLicenseContent["ServiceID"].Trim();
      string xSystemIDOrEmpty = xLicenseContent["SystemID"].Trim();
      // A blank SystemID becomes null, while the other IDs stay as trimmed strings that may be
      // empty.
      string xSystemIDOrNull = string.IsNullOrWhiteSpace(xSystemIDOrEmpty) ? null : xSystemIDOrEmpty;
      string xLicenseID = xLicenseContent["LicenseID"].Trim();
      DateTime? xExpireDateOrNull = getDateFromString(xLicenseContent["ExpireDate"].Trim());
      bool xExpired = getIsExpired(xExpireDateOrNull);
      int? xExpiresInDaysOrZero = getExpiresInDays(xExpireDateOrNull);
      DateTime? xUpgradeDateOrNull = getDateFromString(xLicenseContent["UpgradeDate"].Trim());
      // The UpgradeDate is what gets compared here: a build date later than it sets xUpgrade, and
      // a blank or Unlimited UpgradeDate gives false.
      bool xUpgrade = isSoftwareNewerThanExpireDate(xUpgradeDateOrNull, aSoftwareCreateDate);
      bool xWrongComputer = !LicenseBindingChecker.IsCorrectComputer(xLicenseContent, aNetworkInterfaces);
      string xLicenseVersionString = xLicenseContent["LicenseVersion"].Trim();
      int xLicenseVersion = 0;
      // An empty LicenseVersion gives 0; other non-numeric text makes int.Parse throw a
      // FormatException out of Convert.
      if (xLicenseVersionString != "")
        xLicenseVersion = int.Parse(xLicenseVersionString);

      LicenseFeature[] xFeatures = getFeatureList(xLicenseContent);

      // Disabling is not part of this flag; an empty LicenseID or ServiceID alone makes it false.
      bool xIsValidExceptDisabled = !xExpired && !xUpgrade && !xWrongComputer && xLicenseID != "" && xServiceID != "";
      return new License(aEncryptedBase32Text, aInstallDate, xAutoDelete, xCaption, xServiceID, xSystemIDOrNull, xLicenseID, xIsValidExceptDisabled, xExpireDateOrNull, xExpired, xExpiresInDaysOrZero, xUpgradeDateOrNull, xUpgrade, xWrongComputer, xLicenseVersion, xFeatures);
    }

    private static LicenseRawContent decrypt(string aEncryptedBase32Text)
    {
      string xBase32Cleaned = Base32Encoding.CreateCleanBase32Code(aEncryptedBase32Text);
      string xOpenLicenseText = SimpleCrypting.DecryptString(13562992144932716278UL, xBase32Cleaned);

      return new LicenseRawContent(xOpenLicenseText);
    }

    private static DateTime? getDateFromString(string aDateStringOrUnlimited)
    {
      // Blank or "Unlimited" means no limit; anything else must be dd.MM.yyyy or parsing throws.
      if (string.IsNullOrWhiteSpace(aDateStringOrUnlimited) || aDateStringOrUnlimited == "Unlimited")
        return null;
      return LicenseEntryHelper.ElvoTraDateStringToDateTime(aDateStringOrUnlimited);
    }

    private static bool getIsExpired(DateTime? aExpireDate)
    {
      if (aExpireDate == null)
        return false;
      // Date-only comparison: on the expire day itself the license is still valid, and it expires
      // the day after.
      return DateTime.Today > aExpireDate.Value;
    }

    private static int? getExpiresInDays(DateTime? aExpireDate)
    {
      if (aExpireDate == null)
        return null;
      // Whole days from today, e.g. an expire date nine days ahead gives 9 and yesterday gives -1.
      return (aExpireDate.Value - DateTime.Today).Days;
    }

    private static bool isSoftwareNewerThanExpireDate(DateTime? aExpireDateOrNull, DateTime aSoftwareCreateDate)
    {
      if (aExpireDateOrNull == null)
        return false;
      return aSoftwareCreateDate > aExpireDateOrNull.Value;
    }

    private static bool changeExpireDateIfNecessary(LicenseRawContent aLicenseContent)
    {
      bool xChanged = false;

      // ElvoTraControlSupport licenses are forced to AutoDelete and to expire by tomorrow; only
      // the expiry change feeds the returned flag.
      if (getFeatureList(aLicenseContent).Contains(LicenseFeature.ElvoTraControlSupport))
      {
        if (!aLicenseContent["AutoDelete"].EqualsIgnoreCase("true"))
          aLicenseContent.ReplaceOrAddValueByKey("AutoDelete", "true");

        xChanged = ShortenOrAddExpireDateToTomorrow(aLicenseContent);
      }

      // Runs after the tomorrow rule for every license, so the earlier of the two limits ends up
      // stored.
      bool xShortened = ShortenExpireDateDueToExpireAfterDays(aLicenseContent);

      return xChanged || xShortened;
    }

    public static bool ShortenOrAddExpireDateToTomorrow(LicenseRawContent aLicenseContent)
    {
      DateTime xDateToReplace = DateTime.Today + TimeSpan.FromDays(1);
      string xExpireDateString = aLicenseContent["ExpireDate"];
      bool xEntryChanged;
      // Only a missing, Unlimited or later date is replaced; tomorrow or earlier is kept and false
      // returned.
      if (string.IsNullOrWhiteSpace(xExpireDateString) || xExpireDateString == "Unlimited")
        xEntryChanged = true;
      else
        xEntryChanged = LicenseEntryHelper.ElvoTraDateStringToDateTime(xExpireDateString) > xDateToReplace;

      if (xEntryChanged)
        aLicenseContent.ReplaceOrAddValueByKey("ExpireDate", LicenseEntryHelper.ElvoTraDateTimeToDateString(xDateToReplace));

      return xEntryChanged;
    }

    public static bool ShortenExpireDateDueToExpireAfterDays(LicenseRawContent aLicenseContent)
    {
      bool xChangedSomething = false;

      string xExpireAfterDaysString = aLicenseContent["ExpireAfterDays"];
      int xIntValue;
      if (xExpireAfterDaysString != "" && int.TryParse(xExpireAfterDaysString, out xIntValue))
      {
        // Example: ExpireAfterDays 30 gives a limit 30 days from now; a stored date further out,
        // or none, is replaced, an earlier one stays. The written string drops the time of day.
        DateTime xDateToReplace = DateTime.Now + TimeSpan.FromDays(xIntValue);
        string xExpireDateString = aLicenseContent["ExpireDate"];
        bool xEntryChanged;
        if (string.IsNullOrWhiteSpace(xExpireDateString) || xExpireDateString == "Unlimited")
          xEntryChanged = true;
        else
          xEntryChanged = LicenseEntryHelper.ElvoTraDateStringToDateTime(xExpireDateString) > xDateToReplace;

        if (xEntryChanged)
        {
          aLicenseContent.ReplaceOrAddValueByKey("ExpireDate", LicenseEntryHelper.ElvoTraDateTimeToDateString(xDateToReplace));
          xChangedSomething = true;
        }
      }

      return xChangedSomething;
    }

    private static LicenseFeature[] getFeatureList(LicenseRawContent aLicenseInfo)
    {
      List<LicenseFeature> xFeatureList = new List<LicenseFeature>();

      for (int i = 0; i < aLicenseInfo.Count; i++)
      {
        var xKeyValue = aLicenseInfo.GetItem(i);
        // Any key starting with "feature", in any case, names one feature; names match
        // LicenseFeature case-insensitively, unknown ones are logged and skipped, duplicates are
        // kept.
        if (xKeyValue.Key.StartsWithIgnoreCase("feature"))
        {
          string xContent = xKeyValue.Value.Trim();
          LicenseFeature xFeature;
          if (Enum.TryParse(xContent, true, out xFeature))
            xFeatureList.Add(xFeature);
          else
            Logger.Log($"License contains unknown feature \"{xContent}\" (LicenseID = {aLicenseInfo["LicenseID"]})", LogLevel.Warning);
        }
      }

      return xFeatureList.ToArray();
    }
  }
}
