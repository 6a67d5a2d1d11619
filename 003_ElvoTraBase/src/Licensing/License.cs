using System;
using System.Collections.Generic;

namespace ElvoTra.Base.Licensing
{
  /// <summary>
  /// The decoded content of one licence text, as built by LicenseDecryptConverter.Convert; the
  /// encrypted text is kept so the entry can be saved again.
  /// </summary>
  public class License
  {
    public License(string aEncryptedBase32Text, DateTime aInstallDate, bool aAutoDelete, string aCaption, string aServiceID, string aSystemIDOrNull, string aLicenseID,
      bool aIsValid, DateTime? aExpireDateOrNull, bool aIsExpired, int? aExpiresInDaysOrNull, DateTime? aUpgradeDateOrNull, bool aIsUpgradeExpired, bool aIsWrongComputer,
      int aLicenseVersion, LicenseFeature[] aFeatures)
    {
      EncryptedBase32Text = aEncryptedBase32Text;
      InstallDate = aInstallDate;
      AutoDelete = aAutoDelete;
      Caption = aCaption;
      ServiceID = aServiceID;
      SystemID = aSystemIDOrNull;
      LicenseID = aLicenseID;
      IsValid = aIsValid;
      ExpireDate = aExpireDateOrNull;
      IsExpired = aIsExpired;
      ExpiresInDays = aExpiresInDaysOrNull;
      UpgradeDate = aUpgradeDateOrNull;
      IsUpgradeExpired = aIsUpgradeExpired;
      IsWrongComputer = aIsWrongComputer;
      LicenseVersion = aLicenseVersion;
      Features = aFeatures;
    }

    public string EncryptedBase32Text { get; }
    public DateTime InstallDate { get; }
    public bool AutoDelete { get; }
    public string Caption { get; }
    public string ServiceID { get; }
    /// <summary> Null when the licence names no system. </summary>
    public string SystemID { get; }
    public string LicenseID { get; }
    /// <summary> Not expired, right software version, right computer, with licence and service ID. </summary>
    public bool IsValid { get; }
    /// <summary> Null for an unlimited runtime. </summary>
    public DateTime? ExpireDate { get; }
    public bool IsExpired { get; }
    public int? ExpiresInDays { get; }
    /// <summary> Null for unlimited upgrades. </summary>
    public DateTime? UpgradeDate { get; }
    public bool IsUpgradeExpired { get; }
    public bool IsWrongComputer { get; }
    public int LicenseVersion { get; }
    public IReadOnlyList<LicenseFeature> Features { get; }
  }
}
