/*
 * Checks an encrypted license text before installation and returns the new entry or null. The
 * entry is decrypted and built first. It is then tested against the non-temporary installed
 * licenses by hard rules that throw EntryInstallNotAllowedException. Only when all of these pass
 * is the user asked to confirm softer warnings, and cancelling throws OperationCanceledException.
 * These exceptions and a decryption error are caught in one place, which shows the matching dialog
 * where needed and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ElvoTra.Base.Licensing
{
  public static class LicenseInstallHelper
  {
    /// <summary>
    /// Returns new license entry or null on error cancel message box must be shown
    /// </summary>
    public static LicenseEntry CreateNewLicenseEntryToInstallOrShowErrorAndGetNull(string aEncryptedBase32Text, IEnumerable<LicenseEntry> aExistingLicenses, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces, bool aIsElvoTraControlInstalled)
    {
      try
      {
        LicenseEntry xNewLicenseEntry = LicenseEntry.Create(aEncryptedBase32Text, aNetworkInterfaces);
        
        throwIfInstallNotAllowed(xNewLicenseEntry, aExistingLicenses, aIsElvoTraControlInstalled);
        throwIfUserCancelsWarning(xNewLicenseEntry, aExistingLicenses);
        
        return xNewLicenseEntry;
      }
      catch (OperationCanceledException)
      {
      }
      catch (SimpleCrypting.DecryptException e)
      {
        DialogHelper.ShowWarning("Error installing the new license: Wrong License Text.\nMake sure this is a valid ElvoTra License Text.\nAny changes to the text may lead to an invalid license.", "ElvoTra Warning", e.Message);
      }
      catch (EntryInstallNotAllowedException e)
      {
        DialogHelper.ShowWarning(e.Message, "ElvoTra Warning", null);
      }
      
      return null;
    }

    private static void throwIfInstallNotAllowed(LicenseEntry aEntryToInstall, IEnumerable<LicenseEntry> aExistingLicenses, bool aIsElvoTraControlInstalled)
    {
      // Temporary entries are left out of every rule; the call order decides which message appears
      // when several rules fail.
      List<LicenseEntry> xNonTemporaryLicenses = aExistingLicenses.Where(x => !x.IsTemporary).ToList();
      throwIfLicenseIsAlreadyInstalled(aEntryToInstall, xNonTemporaryLicenses);
      throwIfSystemIDIsDifferentFromInstalled(aEntryToInstall, xNonTemporaryLicenses);
      throwIfUnlimitedAndServiceIDIsDifferentFromInstalled(aEntryToInstall, xNonTemporaryLicenses);
      throwIfElvoTraControlLicenseAndElvoTraControlNotInstalled(aEntryToInstall, aIsElvoTraControlInstalled);
      throwIfCertainFeaturesAlreadyInstalled(aEntryToInstall, xNonTemporaryLicenses);
    }

    private static void throwIfLicenseIsAlreadyInstalled(LicenseEntry aEntryToInstall, IEnumerable<LicenseEntry> aExistingLicenses)
    {
      // Matches on LicenseID alone, so any license carrying an installed ID is rejected whatever
      // its other content.
      if (aExistingLicenses.Any(x => x.License.LicenseID == aEntryToInstall.License.LicenseID))
        throw new EntryInstallNotAllowedException("This license is already installed.");
    }

    private static void throwIfSystemIDIsDifferentFromInstalled(LicenseEntry aEntryToInstall, IEnumerable<LicenseEntry> aExistingLicenses)
    {
      // The new ID is compared with one reference ID, taken from a valid installed license if
      // possible; a blank ID on either side skips the check.
      string xExistingSystemID = getSystemIDWithoutTemporaryOrNull(aExistingLicenses);
      string xNewSystemID = aEntryToInstall.License.SystemID;
      if (!string.IsNullOrWhiteSpace(xExistingSystemID) && !string.IsNullOrWhiteSpace(xNewSystemID))
        if (xNewSystemID != xExistingSystemID)
          throw new EntryInstallNotAllowedException("This license contains a System ID which is different from an installed System ID:\n\n" +
            $"Current: {xExistingSystemID}\nNew: {xNewSystemID}\n\nPlease remove the existing System / ElvoTra Control License first.");
    }

    private static void throwIfUnlimitedAndServiceIDIsDifferentFromInstalled(LicenseEntry aEntryToInstall, List<LicenseEntry> aExistingLicenses)
    {
      // Only licenses without an ExpireDate are held to this: every installed license except
      // ElvoTraControlSupport ones must share the new ServiceID.
      if (aEntryToInstall.License.ExpireDate == null)
        if (aExistingLicenses.Where(x => !x.HasFeature(LicenseFeature.ElvoTraControlSupport)).Any(x => x.License.ServiceID != aEntryToInstall.License.ServiceID))
          throw new EntryInstallNotAllowedException("This license contains a Service ID which is different from installed Licenses.");
    }

    private static void throwIfElvoTraControlLicenseAndElvoTraControlNotInstalled(LicenseEntry aEntryToInstall, bool aIsElvoTraControlInstalled)
    {
      if (aEntryToInstall.HasFeature(LicenseFeature.ElvoTraControl) &&
          !aIsElvoTraControlInstalled)
      {
        throw new EntryInstallNotAllowedException("This license is a ElvoTra Control License but ElvoTra Control is not installed.\n\nPlease only install this license on ElvoTra Microscope Computers.");
      }
    }

    private static void throwIfCertainFeaturesAlreadyInstalled(LicenseEntry aEntryToInstall, IEnumerable<LicenseEntry> aExistingLicenses)
    {
      List<LicenseFeature> xFeaturesToThrowIfAlreadyInstalled = (new List<LicenseFeature>
      {
        LicenseFeature.ElvoTraProject, 
        LicenseFeature.ElvoTraControl,
        LicenseFeature.ElvoTraProjectPlus
      });
      // The check is per feature, so an installed ElvoTraProject does not block a new
      // ElvoTraProjectPlus; installed entries count even when invalid or disabled.
      foreach (var xFeature in xFeaturesToThrowIfAlreadyInstalled)
      {
        if (aExistingLicenses.Any(x => x.HasFeature(xFeature)) && aEntryToInstall.HasFeature(xFeature))
          throw new EntryInstallNotAllowedException($"{xFeature.ToString()} License is already installed. Please delete the existing License first.");
      }
    }

    private static string getSystemIDWithoutTemporaryOrNull(IEnumerable<LicenseEntry> aExistingLicenses)
    {
      return LicenseEntryHelper.GetFirstSystemID(aExistingLicenses);
    }

    private static void throwIfUserCancelsWarning(LicenseEntry aEntryToInstall, IEnumerable<LicenseEntry> aExistingLicenses)
    {
      List<LicenseEntry> xNonTemporaryLicenses = aExistingLicenses.Where(x => !x.IsTemporary).ToList();

      string xWarningText = "";
      // Unlike the hard rule, this also warns for time-limited licenses with a differing
      // ServiceID; ElvoTraControlSupport licenses are ignored.
      if (xNonTemporaryLicenses.Count > 0 && xNonTemporaryLicenses.Any(x => !x.HasFeature(LicenseFeature.ElvoTraControlSupport) && x.License.ServiceID != aEntryToInstall.License.ServiceID))
        xWarningText += "The Service ID of this license is different from installed licenses.\nPlease only install this license if this is a\nspecial license intended for use on this computer.\n\n";

      if (aEntryToInstall.HasFeature(LicenseFeature.ElvoTraControl))
        xWarningText += "This is a ElvoTra Control Microscope-System License.\nPlease install it only on the microscope computer.\n\n";

      if (!aEntryToInstall.License.IsValid)
        xWarningText += "This License is not valid (it is expired or Plus License for wrong computer)\n\n";

      // The user is asked only if a warning was collected; a license with none installs without a
      // prompt.
      if (xWarningText != "")
      {
        xWarningText += "Really install this license?";
        if (DialogHelper.ShowOKCancel(xWarningText, "Really install?", ElvoTraDialogIcon.Warning, null, null).IsNoOrCancel())
          throw new OperationCanceledException();
      }
    }

    [Serializable]
    private class EntryInstallNotAllowedException : Exception
    {
      public EntryInstallNotAllowedException()
      {
      }

      public EntryInstallNotAllowedException(string message)
        : base(message)
      {
      }

      public EntryInstallNotAllowedException(string message, Exception innerException)
        : base(message, innerException)
      {
      }

      protected EntryInstallNotAllowedException(SerializationInfo info, StreamingContext context)
        : base(info, context)
      {
      }
    }
  }
}
