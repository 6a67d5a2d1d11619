/*
 * Bindable view model for one license row: each setter stores its value and raises a change
 * notification only when the value differs, so repeated refreshes from LicenseEntry with equal
 * values raise nothing.
 */
using System;

namespace ElvoTra.Base.Licensing
{
  public class LicenseEntryVM : VMBase
  {
    private string caption;
    private bool isValid;
    private bool expiresSoon;
    private string status;
    private string infos;
    private bool isDisabled;
    private bool isTemporaryInstallable;
    private bool isTemporary;

    public string Caption
    {
      get { return caption; }
      set
      {
        if (caption != value)
        {
          caption = value;
          PropChanged(nameof(Caption));
        }
      }
    }

    public bool IsValid
    {
      get { return isValid; }
      set
      {
        if (isValid != value)
        {
          isValid = value;
          PropChanged(nameof(IsValid));
        }
      }
    }

    public bool ExpiresSoon
    {
      get { return expiresSoon; }
      set
      {
        if (expiresSoon != value)
        {
          expiresSoon = value;
          PropChanged(nameof(ExpiresSoon));
        }
      }
    }
    
    public string Status
    {
      get { return status; }
      set
      {
        if (status != value)
        {
          status = value;
          PropChanged(nameof(Status));
        }
      }
    }
    
    public string Infos
    {
      get { return infos; }
      set
      {
        if (infos != value)
        {
          infos = value;
          PropChanged(nameof(Infos));
        }
      }
    }

    public bool IsDisabledVisible
    {
      // The disable option is offered only when DeveloperFlags.IsDevelop() is true and the entry
      // is not temporary.
      get { return DeveloperFlags.IsDevelop() && !IsTemporary; }
    }

    public event Action OnIsDisabledChanged;
    public bool IsDisabled
    {
      get { return isDisabled; }
      set
      {
        if (isDisabled != value)
        {
          isDisabled = value;
          PropChanged(nameof(IsDisabled));
          // Raised after the notification so LicenseEntry can read the new value, recompute
          // validity and refresh the other properties.
          OnIsDisabledChanged?.Invoke();
        }
      }
    }

    public bool IsTemporaryInstallable
    {
      get { return isTemporaryInstallable; }
      set
      {
        if (isTemporaryInstallable != value)
        {
          isTemporaryInstallable = value;
          PropChanged(nameof(IsTemporaryInstallable));
          // Also notifies the computed IsDisabledVisible so that bindings read it again.
          Changed(nameof(IsDisabledVisible));
        }
      }
    }

    public bool IsTemporary
    {
      get { return isTemporary; }
      set
      {
        if (isTemporary != value)
        {
          isTemporary = value;
          PropChanged(nameof(IsTemporary));
        }
      }
    }

    /// <summary>
    /// Skips the change check and OnIsDisabledChanged, for writing back a state that LicenseEntry
    /// already holds.
    /// </summary>
    internal void SetIsDisabledSilent(bool aIsDisabled)
    {
      isDisabled = aIsDisabled;
      Changed(nameof(IsDisabled));
    }
  }
}
