/*
 * Wraps a decrypted License with per-installation state, a disabled flag and an optional temporary
 * mode, and keeps a LicenseEntryVM in step with it. The constructor computes IsValidAndNotDisabled
 * and then fills the view model, and a later IsDisabled change from the view model repeats both
 * steps in that order. LicenseEntryHelper works on collections of entries: it picks the first
 * service or system ID, finds licenses that expire soon, shows the expiry or no-license warning at
 * most once a day using a date kept in a file, and converts between DateTime and the dd.MM.yyyy
 * license format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
  public class LicenseEntry
  {
    /// <summary>
    /// Null for a regular entry; a value makes IsTemporary true and limits validity to the
    /// CanBeValid modes.
    /// </summary>
    private readonly TemporaryLicenseMode? temporaryMode;

    /// <summary>
    /// For stored licenses: the saved install date and disabled flag pass through, and the entry is
    /// never temporary.
    /// </summary>
    public static LicenseEntry CreateLoaded(string aEncryptedBase32Text, DateTime aInstallDate, bool aIsDisabled, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
    {
      return new LicenseEntry(LicenseDecryptConverter.Convert(aEncryptedBase32Text, aInstallDate, ElvoTraLicenseBuildDate.Date, aNetworkInterfaces), null, aIsDisabled);
    }

    public static LicenseEntry Create(string aEncryptedBase32Text, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces, TemporaryLicenseMode? aTemporaryModeOrNull = null)
    {
      return new LicenseEntry(LicenseDecryptConverter.Convert(aEncryptedBase32Text, DateTime.Now, ElvoTraLicenseBuildDate.Date, aNetworkInterfaces), aTemporaryModeOrNull, false);
    }

    public LicenseEntry(License aLicense, TemporaryLicenseMode? aTemporaryMode = null, bool aIsDisabled = false)
    {
      License = aLicense;
      IsDisabled = aIsDisabled;
      temporaryMode = aTemporaryMode;

      VM = new LicenseEntryVM();
      // Copies a user toggle back into the entry; updateIsValid must run before updateVM, because
      // the view model reads IsValidAndNotDisabled.
      VM.OnIsDisabledChanged += delegate
      {
        IsDisabled = VM.IsDisabled;
        updateIsValid();
        updateVM();
      };

      updateIsValid();
      updateVM();
    }

    public LicenseEntryVM VM { get; }

    public License License { get; }

    public bool IsValidAndNotDisabled { get; private set; }

    public bool IsTemporary
    {
      get { return temporaryMode != null; }
    }

    public bool IsDisabled { get; private set; }

    public bool HasFeature(LicenseFeature aFeature)
    {
      return License.Features.Any(x => x == aFeature);
    }

    private void updateVM()
    {
      VM.Caption = License.Caption + (temporaryMode != null ? " (NOT INSTALLED)" : "");
      // A 14-day window for the row, separate from the 40-day window of the startup message.
      VM.ExpiresSoon = LicenseEntryHelper.GetExpiresSoon(this, 14);
      VM.IsValid = IsValidAndNotDisabled;
      VM.Status = getStatusStringValidOrInvalid();
      VM.Infos = string.Join("\r\n", getInfoList());
      VM.IsTemporaryInstallable = isTemporaryValidAndInstallable();
      VM.IsTemporary = IsTemporary;
      // The silent setter keeps this write-back from raising OnIsDisabledChanged and re-entering
      // the handler above.
      VM.SetIsDisabledSilent(IsDisabled);
    }

    private void updateIsValid()
    {
      // A temporary entry in Installable mode is never valid here, even when its License is.
      IsValidAndNotDisabled = !IsDisabled &&
        (temporaryMode == null || temporaryMode == TemporaryLicenseMode.CanBeValid || temporaryMode == TemporaryLicenseMode.CanBeValidAndInstallable) &&
        License.IsValid;
    }

    private string getStatusStringValidOrInvalid()
    {
      if (IsValidAndNotDisabled)
        return "Valid";
      if (IsDisabled)
        return "Disabled";

      return "Invalid";
    }

    /// <summary>
    /// Valid entries name their expiry or, when unlimited and installable, say so; invalid ones
    /// list every applying reason joined with ", " through Combine.
    /// </summary>
    private string getStatusWithDetails()
    {
      string xStatusString;
      if (IsValidAndNotDisabled)
      {
        xStatusString = "Valid";
        
        if (License.ExpireDate != null)
          xStatusString += $" until {License.ExpireDate.Value.ToShortDateString()}";
        else if (isTemporaryValidAndInstallable())
          xStatusString += " (Installable!)";
      }
      else
      {
        xStatusString = "Invalid: ";
        string xReason = "";
        if (License.IsExpired)
          xReason = xReason.Combine(", ", "Expired");
        if (License.IsUpgradeExpired)
          xReason = xReason.Combine(", ", "Wrong Software Version");
        if (License.IsWrongComputer)
          xReason = xReason.Combine(", ", "Wrong Computer");
        if (IsDisabled)
          xReason = xReason.Combine(", ", "Disabled");
        if (License.LicenseID == "")
          xReason = xReason.Combine(", ", "No LicenseID");
        if (License.ServiceID == "")
          xReason = xReason.Combine(", ", "No ServiceID");
        
        // A temporary entry blocked only by its mode can still hold a valid License, so
        // "Installable" may be the only reason shown.
        if (isTemporaryValidAndInstallable())
          xReason = xReason.Combine(", ", "Installable");

        xStatusString += xReason;
      }
      
      return xStatusString;
    }

    private bool isTemporaryValidAndInstallable()
    {
      bool xTemporaryInstallable = temporaryMode == TemporaryLicenseMode.Installable ||
                                   temporaryMode == TemporaryLicenseMode.CanBeValidAndInstallable;
      // Needs an installable temporary mode and a valid License; the disabled flag plays no part.
      return License.IsValid && xTemporaryInstallable;
    }

    /// <summary>
    /// Lines are joined with CRLF in updateVM; the System ID line appears only when it is not
    /// blank.
    /// </summary>
    private List<string> getInfoList()
    {
      List<string> xInfoText = new List<string>();
      xInfoText.Add(License.Caption);

      xInfoText.Add("============================");
      if (!string.IsNullOrWhiteSpace(License.SystemID))
        xInfoText.Add("System ID: " + License.SystemID);
      xInfoText.Add("Service ID: " + License.ServiceID);
      xInfoText.Add("License ID: " + License.LicenseID);

      xInfoText.Add("");
      xInfoText.Add($"License is {getStatusWithDetails()}");
      xInfoText.Add("Installed: " + LicenseEntryHelper.ElvoTraDateTimeToDateString(License.InstallDate));
      if (License.ExpireDate != null)
        xInfoText.Add("Expire Date: " + LicenseEntryHelper.ElvoTraDateTimeToDateString(License.ExpireDate.Value));
      else
        xInfoText.Add("Unlimited Runtime");

      if (License.UpgradeDate != null)
        xInfoText.Add("Upgrades until: " + LicenseEntryHelper.ElvoTraDateTimeToDateString(License.UpgradeDate.Value));
      else
        xInfoText.Add("Unlimited Upgrades");

      xInfoText.Add("Enabled Features:");
      foreach (LicenseFeature xFeature in License.Features)
        xInfoText.Add("  - " + xFeature.ToString());

      return xInfoText;
    }
  }

  public static class LicenseEntryHelper
  {
    public static bool HasValidFeature(this IEnumerable<LicenseEntry> aLicenses, LicenseFeature aLicenseFeature)
    {
      return aLicenses.Any(x => x.IsValidAndNotDisabled && x.HasFeature(aLicenseFeature));
    }

    public static bool GetExpiresSoon(LicenseEntry aEntry, int aDays)
    {
      bool xExpiresSoon = false;
      // Temporary entries never count. With aDays 14, ExpiresInDays of 0 or 14 qualifies, while
      // 15, -1 (already expired) and null (unlimited) do not.
      if (!aEntry.IsTemporary)
      {
        if (aEntry.License.ExpiresInDays != null)
          if (aEntry.License.ExpiresInDays.Value >= 0)
            if (aEntry.License.ExpiresInDays.Value <= aDays)
              xExpiresSoon = true;
      }
      return xExpiresSoon;
    }

    public static void ShowExpireSoonOrNoLicenseWarningIfNecessary(this IEnumerable<LicenseEntry> aLicenses)
    {
      // With no valid entry, the no-license warning replaces the expiry check; otherwise
      // ElvoTraControlSupport licenses are left out of the expiry message.
      if (!aLicenses.Any(x => x.IsValidAndNotDisabled))
        DialogHelper.ShowWindowsMessageBoxWarning("No valid licenses found.", "ElvoTra License Info");
      else
        showExpireSoonIfNecessary(aLicenses.Where(x => !x.HasFeature(LicenseFeature.ElvoTraControlSupport)).ToList());
    }

    private static void showExpireSoonIfNecessary(IEnumerable<LicenseEntry> aLicenses)
    {
      string xExpireSoonInfoText = GetExpiresSoonInfoText(aLicenses, 40);
      if (xExpireSoonInfoText != null)
      {
        // The date file is touched only when there is something to show, so a day without expiring
        // licenses does not use up that day's message.
        if (alreadyShownToday())
          return;

        DialogHelper.ShowWindowsMessageBoxWarning(xExpireSoonInfoText, "ElvoTra License Info");
      }
    }

    public static string GetExpiresSoonInfoText(IEnumerable<LicenseEntry> aLicenses, int aDays)
    {
      List<LicenseEntry> xExpiresSoon = aLicenses.Where(x => GetExpiresSoon(x, aDays)).ToList();
      if (xExpiresSoon.Any())
      {
        string xText = "The following license(s) expire soon:\n\n";
        foreach (LicenseEntry xEntry in xExpiresSoon)
          xText += $" - {xEntry.License.Caption} ({xEntry.License.ExpiresInDays.Value.ToString()} Days Remaining)\n";

        return xText;
      }
      return null;
    }

    private static bool alreadyShownToday()
    {
      string xFileName = ElvoTra.Base.Persistence.ElvoTraDirectories.Instance.ElvoTraSuiteLicensePath + "LastExpireSoonMessageDate.txt";
      string xTodayString = ElvoTraDateTimeToDateString(DateTime.Today);
      
      if (File.Exists(xFileName))
      {
        // Preset to today, so if the read never assigns a value the message counts as already
        // shown.
        string xLoadedText = xTodayString;
        FileHelperSafeLoadSave.RetryOnIOException(xFileName, () => xLoadedText = File.ReadAllText(xFileName));
        if (xLoadedText == xTodayString)
          return true;
      }
      
      // Today's date is stored before the dialog opens, so a second call on the same day returns
      // early.
      FileHelperSafeLoadSave.RetryOnIOException(xFileName, () => File.WriteAllText(xFileName, xTodayString));
      return false;
    }

    public static string GetFirstServiceID(this IEnumerable<LicenseEntry> aLicenses)
    {
      // Ignores temporary entries, prefers the first valid, non-disabled one and falls back to the
      // first remaining entry.
      List<LicenseEntry> xNonTemporaryLicenses = aLicenses.Where(x => !x.IsTemporary).ToList();
      LicenseEntry xFirstValid = xNonTemporaryLicenses.Where(x => x.IsValidAndNotDisabled).ToList().FirstOrNull();
      if (xFirstValid == null)
        xFirstValid = xNonTemporaryLicenses.FirstOrNull();
      return xFirstValid?.License.ServiceID;
    }

    public static string GetFirstSystemID(this IEnumerable<LicenseEntry> aLicenses)
    {
      List<LicenseEntry> xNonTemporaryLicenses = aLicenses.Where(x => !x.IsTemporary).ToList();
      // Same preference as GetFirstServiceID, but entries whose SystemID is null or blank are
      // skipped.
      string xFirstNonEmptyValidSystemID = xNonTemporaryLicenses.Where(x => x.IsValidAndNotDisabled).ToList().Select(x => x.License.SystemID).NotNull().FirstOrNull(x => !string.IsNullOrWhiteSpace(x));
      if (string.IsNullOrWhiteSpace(xFirstNonEmptyValidSystemID))
        xFirstNonEmptyValidSystemID = xNonTemporaryLicenses.Select(x => x.License.SystemID).NotNull().FirstOrNull(x => !string.IsNullOrWhiteSpace(x));
      return xFirstNonEmptyValidSystemID;
    }

    public static DateTime ElvoTraDateStringToDateTime(string aElvoTraDateString)
    {
      // Exact dd.MM.yyyy in the invariant culture, independent of regional settings; other forms
      // throw. The method below writes the same format, so both round-trip at day precision.
      return DateTime.ParseExact(aElvoTraDateString, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string ElvoTraDateTimeToDateString(DateTime aDateTime)
    {
      return aDateTime.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }
  }
}
