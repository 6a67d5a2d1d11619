using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Threading.Tasks;
using System.ServiceModel;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.Base;

// Use no normal namespace to avoid conflict with old CCD_EEPROM_Setup
namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    public class Setup
    {
        public SetupVM VM { get; } = new SetupVM();

        readonly IUHTSSetup UHTSSetupProxy;
        readonly ISpectrographCalibration CalibrationProxy;
        readonly IEnumerable<GratingVM> allGratingVMs;
        readonly SerialNumberEditor serialNumberEditor = new SerialNumberEditor();

        public Setup(IUHTSSetup aUHTSSetup, ISpectrographCalibration calibrationProxy)
        {
            CalibrationProxy = calibrationProxy;
            UHTSSetupProxy = aUHTSSetup;
            
            IEnumerable<SetupGrating> setupGratings = GratingListParser.LoadFromFileOrEmptyShowWarning();
            allGratingVMs = setupGratings.Select(x => new GratingVM(x.DisplayName, x)).ToList();

            var spectrometerVMs = UHTSSetupInfoParser.LoadFromFileOrEmptyShowWarning().Select(x => new SpectrographVM(x.DisplayName, x)).ToList();
            // Index 0 is the "Not Configured" entry, which has null SpectrographInfo, and it is
            // selected at startup.
            spectrometerVMs.Insert(0, spectrometerVMNotConfigured);

            // This is a blocking service call behind a progress dialog. Whether the encoder choice
            // is shown depends only on the capability the connected device reports.
            bool hasRotationEncoder =
                ProgressHelper
                    .Show("Connecting", aUHTSSetup.GetSpectrographDescription)
                    .Capabilities.Contains(SpectrographCapabilities.HasRotationEncoder);
            VM.ShowRotationEncoder = hasRotationEncoder;

            // Fill possible values and set current value
            VM.Spectrographs.SetPossibleValues(spectrometerVMs, x => x.Name);
            VM.Spectrographs.ValueIndex = 0;

            // Event handling
            VM.Spectrographs.OnParameterChanged += () => updateValidGratingsAndSetDefault();
            VM.TurretType.OnParameterChanged += ()=> updateGrating3VisibilityAndCheckStartupGrating();
            VM.SortGratingsCommand = new ActionCommand(() => sortGratings());
            VM.UseDefaultGratingsCommand = new ActionCommand(() => updateValidGratingsAndSetDefault());
            VM.WriteCommand = new ActionCommand(() => write());

            // The defaults are applied once by hand because the change handlers above fire only on
            // later edits. Encoder visibility must already be set here so the encoder default is
            // applied.
            updateValidGratingsAndSetDefault();
            updateGrating3VisibilityAndCheckStartupGrating();

            var editor = new Editor(aUHTSSetup, CalibrationProxy);
            VM.EditorVM = editor.VM;
            VM.SerialNumber = serialNumberEditor.VM;
        }

        void updateValidGratingsAndSetDefault()
        {
            // This cannot happen with the list filled as above, because "Not Configured" is a
            // non-null entry with null info.
            if (VM.Spectrographs.Value == null)
            {
                throw new Exception("VM.Spectrographs.Value == null");
            }
            var validGratingVMs = getValidGratingVMsForSpectrometer(allGratingVMs, VM.Spectrographs.Value.SpectrographInfo);
            setValidGratingsInVM(validGratingVMs);
            var defaultGratingVMs = getDefaultGratingVMsForSpectrometer(validGratingVMs, VM.Spectrographs.Value.SpectrographInfo);
            setCurrentGratingSelectionOrdered(defaultGratingVMs);
            setRotationEncoderDefaultForSpectrometer(VM.Spectrographs.Value.SpectrographInfo);
        }

        void setRotationEncoderDefaultForSpectrometer(UHTSSetupInfo spectrographInfo)
        {
            if (spectrographInfo != null && VM.ShowRotationEncoder)
            {
                // Hardware types 4 and 9 default to the Renishaw encoder, and all others to RSF.
                // The default is applied only when the device reports an encoder.
                switch (spectrographInfo.HardwareTypeIDNumber)
                {
                    case 4:
                    case 9:
                        VM.RotationEncoderType.Value = RotationEncoderType.Renishaw_5nmResolution;
                        break;
                    default:
                        VM.RotationEncoderType.Value = RotationEncoderType.RSF_50nmResolution;
                        break;
                }
            }
        }

        void setValidGratingsInVM(IEnumerable<GratingVM> aValidGratingVMs)
        {
            VM.Grating1.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
            VM.Grating2.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
            VM.Grating3.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
        }

        static IEnumerable<GratingVM> getValidGratingVMsForSpectrometer(IEnumerable<GratingVM> aAllGratingVMs, UHTSSetupInfo aSpectrometerInfo)
        {
            // "Not Configured" is always the first choice, even when no spectrograph is selected.
            var validGratings = new List<GratingVM>() { notConfiguredGratingVM };
            if (aSpectrometerInfo != null)
            {
                var validGratingsForCurrentSpectrometer = getGratingsByIDsKeepOrderShowWarningIfNecessary(aAllGratingVMs, aSpectrometerInfo.ValidGratingIDs);
                validGratings.AddRange(validGratingsForCurrentSpectrometer);
            }
            return validGratings;
        }

        private static IEnumerable<GratingVM> getGratingsByIDsKeepOrderShowWarningIfNecessary(IEnumerable<GratingVM> aAllGratings, IEnumerable<string> aGratingIDsToFind)
        {
            var foundGratings = new List<GratingVM>();
            foreach (var aGratingIDToFind in aGratingIDsToFind)
            {
                // SingleOrNull is expected to fail on duplicate IDs in the grating list. The
                // null-Grating check skips the "Not Configured" entry.
                var foundGrating = aAllGratings.SingleOrNull(x => x.Grating != null && x.Grating.GratingID == aGratingIDToFind);
                if (foundGrating == null)
                {
                    // An unknown ID gives a warning and is skipped, so the result can be shorter
                    // than the ID list. The ID order is kept.
                    DialogHelper.ShowWarning("Grating \"" + aGratingIDToFind + "\" is unknown or the default not in list of valid gratings");
                }
                else
                {
                    foundGratings.Add(foundGrating);
                }
            }
            return foundGratings;
        }

        static List<GratingVM> getDefaultGratingVMsForSpectrometer(IEnumerable<GratingVM> aGratingVMsForCurrent, UHTSSetupInfo aSpectrometerInfo)
        {
            var defaultGratingVMs = new List<GratingVM>();
            if (aSpectrometerInfo != null)
            {
                // Defaults are looked up among the valid gratings only. A default that is not also
                // in ValidGratingIDs is warned about and left out.
                defaultGratingVMs = getGratingsByIDsKeepOrderShowWarningIfNecessary(aGratingVMsForCurrent, aSpectrometerInfo.DefaultGratingIDs).ToList();
            }
            return defaultGratingVMs;
        }

        void updateGrating3VisibilityAndCheckStartupGrating()
        {
            bool isThreeGratingTurret = VM.TurretType.Value == GratingTurretType.ThreeGratingTurret;
            VM.Grating3Visible = isThreeGratingTurret;
        }

        void sortGratings()
        {
            // Sorting works only when every slot has a value. Any null makes it do nothing, and
            // write reports the problem.
            if (VM.Grating1.Value == null || VM.Grating2.Value == null || VM.Grating3.Value == null)
            {
                return; // Ignore. Other parameters are invalid but this is checked later.
            }
            // "Not Configured" entries drop out, so the configured gratings move up into the first
            // slots. For example, 1200, none, 600 sorts to 600, 1200, Not Configured.
            var gratingList = new List<GratingVM> { VM.Grating1.Value, VM.Grating2.Value, VM.Grating3.Value }.Where(x => x.Grating != null).ToList();
            // On a two-grating turret only the first two configured gratings are kept. A hidden
            // third selection is discarded and its slot reset to Not Configured.
            if (!VM.Grating3Visible)
            {
                gratingList = gratingList.Take(2).ToList();// Cutt off third Grating for 2 Grating Turret
            }
            var sortedGratings = gratingList.OrderBy(x => x.Grating.GroovesPerMM).ToList();
            setCurrentGratingSelectionOrdered(sortedGratings);
        }

        /// <summary>
        /// This always assigns all three slots. Missing positions become "Not Configured", and
        /// entries beyond the third are ignored.
        /// </summary>
        void setCurrentGratingSelectionOrdered(List<GratingVM> aGratingVMs)
        {
            var grating1VM = notConfiguredGratingVM;
            var grating2VM = notConfiguredGratingVM;
            var grating3VM = notConfiguredGratingVM;
            int gratingCount = aGratingVMs.Count;

            if (gratingCount > 0)
            {
                grating1VM = aGratingVMs[0];
            }
            if (gratingCount > 1)
            {
                grating2VM = aGratingVMs[1];
            }
            if (gratingCount > 2)
            {
                grating3VM = aGratingVMs[2];
            }
            VM.Grating1.Value = grating1VM;
            VM.Grating2.Value = grating2VM;
            VM.Grating3.Value = grating3VM;
        }

        HarmonicDriveEncoderInfo getRotationEncoderData()
        {
            // With no encoder capability, null is written and validation is told not to expect
            // one. An unlisted enum value also yields null.
            if (!VM.ShowRotationEncoder)
            {
                return null;
            }
            switch (VM.RotationEncoderType.Value)
            {
                case RotationEncoderType.Renishaw_5nmResolution:
                    return HarmonicDriveEncoderInfo.Renishaw_26Bit_5nm();
                case RotationEncoderType.RSF_50nmResolution:
                    return HarmonicDriveEncoderInfo.RSF_32Bit_50nm();
                default:
                    return null;
            }
        }

        static readonly SpectrographVM spectrometerVMNotConfigured = new SpectrographVM("Not Configured", null);
        static readonly GratingVM notConfiguredGratingVM = new GratingVM("Not Configured", null);

        void write()
        {
            // Confirmation comes first, so cancelling does no validation and shows no
            // serial-number warning.
            if (DialogHelper
                    .ShowOKCancel("Really write whole eeprom?", icon: ElvoTraDialogIcon.Question)
                    .IsNoOrCancel())
            {
                return;
            }
            if (VM.Spectrographs.Value == null)
            {
                throw new Exception("VM.Spectrographs.Value == null");
            }
            // A null here means a list had no selection at all. This differs from the "Not
            // Configured" entry, whose Grating is null.
            if (VM.Grating1.Value == null || VM.Grating2.Value == null || VM.Grating3.Value == null)
            {
                throw new Exception("VM.Grating 1 2 or 3.Value == null");
            }
            var setupInfoForSpectrograph = VM.Spectrographs.Value.SpectrographInfo;
            var turretType = VM.TurretType.Value;
            // Slots left at "Not Configured" give null gratings here. They stay in the array and
            // are filtered out when the EEPROM grating list is built.
            var gratings = new[] { VM.Grating1.Value.Grating, VM.Grating2.Value.Grating, VM.Grating3.Value.Grating };
            int? serialNumber = serialNumberEditor.GetSerialNumber();
            if (serialNumber == null)
            {
                DialogHelper.ShowWarning("Can't write to EEPROM. Serial Number not set.");
                return;
            }

            var rotationEncoderInfo = getRotationEncoderData();

            var setupData = new UHTSSetupData(setupInfoForSpectrograph, rotationEncoderInfo, turretType, gratings, serialNumber.Value);

            try
            {
                // Validation runs before the progress dialog opens, so bad input gives the warning
                // below and nothing reaches the hardware. Exceptions from the write itself are not
                // caught by this handler.
                var validatedData = ValidateSpectrographSetupData.ValidateUHTSSetupData(setupData, VM.ShowRotationEncoder);
                ProgressHelper.ShowCatchOCE("Writing to Spectrograph Hardware", async (aProgress) =>
                    await writeValidatedDataToHardware(validatedData, UHTSSetupProxy, CalibrationProxy));
            }
            catch (SpectrographSetupDataValidationException ex)
            {
                DialogHelper.ShowWarning("Please verify that you have entered correct information: " + ex.Message);
                return;
            }
        }
        
        static async Task writeValidatedDataToHardware(ValidatedUHTSSetupData setupData, IUHTSSetup uhtsSetupProxy, ISpectrographCalibration calibrationProxy)
        {
            try
            {
                // The order matters. Defaults and the grating list are written first, and only
                // then are the calibrations refreshed from the store for the newly written
                // gratings. A FaultException partway through leaves the earlier writes in place
                // and skips the rest.
                await uhtsSetupProxy.WriteUHTSDefaults(setupData.ValidatedDefaults, true);
                await uhtsSetupProxy.WriteGratingsList(setupData.ValidatedGratings);
                await calibrationProxy.UpdateGratingCalibrationsFromCalibrationStore();
            }
            catch (FaultException ex)
            {
                DialogHelper.ShowWarning("Writing Data to Hardware failed: " + ex.Message,details: ex.ToString());
            }
        }
    }

    // Data Structures which are stored in UHTSSetup

    public class SetupGrating
    {
        public SetupGrating(string aGratingID, string aDisplayName, float aGroovesPerMM, float aBlazeWavelengthNM)
        {
            GratingID = aGratingID;
            DisplayName = aDisplayName;
            GroovesPerMM = aGroovesPerMM;
            BlazeWavelengthNM = aBlazeWavelengthNM;
        }

        /// <summary>
        /// Unique identifier of the grating
        /// </summary>
        public string GratingID { get; }
        /// <summary>
        /// Display name on the GUI
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Grating constant
        /// </summary>
        public float GroovesPerMM { get; }
        /// <summary>
        /// Optimized wavelength
        /// </summary>
        public float BlazeWavelengthNM { get; }

        /// <summary>
        /// Equality and the hash use only GratingID, so two entries with the same ID but different
        /// names or values count as equal. GetHashCode throws if GratingID is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SetupGrating other)
            {
                return this.GratingID.Equals(other.GratingID, StringComparison.InvariantCulture);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.GratingID.GetHashCode();
        }
    }

    public class SetupVM : VMBase
    {
        public SetupVM()
        {
            
        }

        public SerialNumberEditorVM SerialNumber { get; set; }

        public EditorVM EditorVM { get; set; } = new EditorVM();

        public ListParameter<SpectrographVM> Spectrographs { get; } = new ListParameter<SpectrographVM>("Spectrograph Type");

        public bool ShowRotationEncoder { get; set; }
        public EnumParameter<GratingTurretType> TurretType { get; } = new EnumParameter<GratingTurretType>("Turret Type", GratingTurretType.ThreeGratingTurret);
        public EnumParameter<RotationEncoderType> RotationEncoderType { get; } = new EnumParameter<RotationEncoderType>("Rotation Encoder Type");
        public ListParameter<GratingVM> Grating1 { get; } = new ListParameter<GratingVM>("Grating 1");
        public ListParameter<GratingVM> Grating2 { get; } = new ListParameter<GratingVM>("Grating 2");
        public ListParameter<GratingVM> Grating3 { get; } = new ListParameter<GratingVM>("Grating 3");

        bool grating3Visible = false;
        public bool Grating3Visible
        {
            get => this.grating3Visible;
            set
            {
                if (this.grating3Visible != value)
                {
                    this.grating3Visible = value;
                    PropChanged();
                }
            }
        }

        public ActionCommand SortGratingsCommand { get; set; }
        public ActionCommand UseDefaultGratingsCommand { get; set; }
        public ActionCommand WriteCommand { get; set; }
    }

    /// <summary>
    /// These are sample values for a design-time view with no service connection.
    /// </summary>
    class DummySetupVM : SetupVM
    {
        public DummySetupVM()
        {
            var spectrometerVMs = new List<SpectrographVM>
            {
                new SpectrographVM( "UHTS300 Vis",
                    new UHTSSetupInfo("UHTS300 Vis", 5, 5f, 6f, 7f, 532,
                        new List<string>(){"123"}, new List<string>() { "234" }))
            };
            Spectrographs.SetPossibleValues(spectrometerVMs, x => x.Name);
            Spectrographs.ValueIndex = 0;

            var grating1VMs = new List<GratingVM>
            {
                new GratingVM("None", null),
                new GratingVM("600 g/mm", null)
            };

            Grating1.SetPossibleValues(grating1VMs, x => x.DisplayName);
            Grating2.SetPossibleValues(grating1VMs, x => x.DisplayName);
            Grating3.SetPossibleValues(grating1VMs, x => x.DisplayName);

            Grating3Visible = true;

            this.EditorVM = new EditorVM();
        }
    }

    public class SpectrographVM : VMBase
    {
        public readonly UHTSSetupInfo SpectrographInfo;

        public SpectrographVM(string aDisplayName, UHTSSetupInfo aSpectrographInfo)
        {
            Name = aDisplayName;
            SpectrographInfo = aSpectrographInfo;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
    public class UHTSSetupData
    {
        public readonly UHTSSetupInfo SetupInfo;
        public readonly HarmonicDriveEncoderInfo RotationEncoderInfo;
        public readonly GratingTurretType TurretType;
        public readonly SetupGrating[] GratingsWithNulls;
        public readonly int SerialNumber;

        public UHTSSetupData(UHTSSetupInfo aSetupInfo, HarmonicDriveEncoderInfo aRotationEncoderInfo, GratingTurretType aTurretType,
            SetupGrating[] aGratingsWithNulls, int aSerialNumber)
        {
            SetupInfo = aSetupInfo;
            RotationEncoderInfo = aRotationEncoderInfo;
            TurretType = aTurretType;
            GratingsWithNulls = aGratingsWithNulls;
            SerialNumber = aSerialNumber;
        }
    }
    /// <summary>
    /// Exception thrown by validation of setuo data
    /// </summary>
    public class SpectrographSetupDataValidationException : Exception
    {
        public SpectrographSetupDataValidationException(string message) : base(message)
        {
        }
    }

    public class ValidatedUHTSSetupData
    {
        public readonly UHTSDefaults ValidatedDefaults;
        public readonly List<UHTSGratingEEPROMData> ValidatedGratings;

        public ValidatedUHTSSetupData(UHTSSetupData validatedSetupData)
        {
            // A null SetupInfo is the "Not Configured" spectrograph entry. It has no geometry, so
            // construction stops with ArgumentException.
            if (validatedSetupData.SetupInfo == null)
            {
                throw new ArgumentException();
            }
            // The numeric hardware ID from the setup file is cast to the EEPROM enum as it stands.
            // An ID with no matching enum member still passes through as that raw number.
            var hardwareType = (UHTSHardwareIdForEEPROM)validatedSetupData.SetupInfo.HardwareTypeIDNumber;
            float focalLength = validatedSetupData.SetupInfo.FocalLengthMM;
            float deltaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.DeltaDegrees);
            float gammaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.GammaDegrees);
            float startupWavelength = validatedSetupData.SetupInfo.StartupWavelength;
            ValidatedDefaults = new UHTSDefaults(hardwareType, validatedSetupData.SerialNumber, focalLength, gammaRad, deltaRad, startupWavelength, validatedSetupData.RotationEncoderInfo );

            ValidatedGratings = MakeGratingListFromValidatedData(validatedSetupData);
        }

        List<UHTSGratingEEPROMData> MakeGratingListFromValidatedData(UHTSSetupData validatedSetupData)
        {
            if (validatedSetupData.SetupInfo == null)
            {
                throw new ArgumentException();
            }
            float focalLength = validatedSetupData.SetupInfo.FocalLengthMM;
            // Gamma stays double here because AdjustValueFromGamma takes the radian value before
            // the narrowing cast; delta and focal length match the values in ValidatedDefaults.
            double gammaRad = AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.GammaDegrees);
            float deltaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.DeltaDegrees);
            // Nulls are removed before Select, so i is the position among the configured gratings
            // only, not the UI slot. A "Not Configured" Grating 2 with a Grating 3 set gives that
            // grating index 1 and the 120-degree offset.
            var gratingList = validatedSetupData.GratingsWithNulls.Where(g => g != null).Select((g, i) =>
            {
                double adjustValue = UHTSGratingEEPROMData.AdjustValueFromGamma(gammaRad);
                // Gratings are placed evenly around the turret, so slot 0 is 0 rad. A two-slot
                // turret puts slot 1 at pi (180 degrees). A three-slot turret puts slots 1 and 2
                // at 2pi/3 and 4pi/3 (120 and 240 degrees).
                float offset = GratingIndexAndTurretTypeToOffset(i, validatedSetupData.TurretType);

                var gratingData = new UHTSGratingEEPROMData(i, 0, g.GroovesPerMM, g.BlazeWavelengthNM)
                    .WithDeltaAndFocalLength(deltaRad, focalLength)
                    .WithOffsetAndAdjust(offset, (float)adjustValue);
                return gratingData;
            });
            return gratingList.ToList();
        }

        /// <summary>
        /// Returns offset from EMI calculation used in ApR.
        /// </summary>
        static float GratingIndexAndTurretTypeToOffset(int aIndex, GratingTurretType turretType)
        {
            // Indexes outside 0..2, index 2 on a two-grating turret, or index 1 with any other
            // turret type throw a plain Exception. A third non-null grating with TwoGratingTurret
            // fails here while the list is built.
            switch (aIndex)
            {
                case 0:
                    return 0;
                case 1:
                    if (turretType == GratingTurretType.TwoGratingTurret)
                    {
                        return (float)Math.PI; // 180 Degree
                    }
                    if (turretType == GratingTurretType.ThreeGratingTurret)
                    {
                        return (float)(Math.PI * 2d / 3d); // 2\3 * 180 Degree
                    }
                    throw new Exception();
                case 2:
                    if (turretType == GratingTurretType.ThreeGratingTurret)
                    {
                        return (float)(Math.PI * 4d / 3d); // 4\3 * 180 Degree 
                    }
                    throw new Exception();
                default:
                    throw new Exception();
            }
        }
    }

}
