/*
 * Provides two WPF-bound tools for configuring a spectrograph's EEPROM through the IUHTSSetup and
 * ISpectrographCalibration proxies. Setup builds a complete configuration from a spectrograph
 * type, a turret type and up to three catalog gratings. It validates that configuration into
 * ValidatedUHTSSetupData, then writes the defaults and gratings and asks for a calibration
 * refresh. Editor is created by Setup with the same proxies. It reads the raw defaults and six
 * grating records into editable view models, converts edits back into records, writes them, and
 * can copy the whole EEPROM contents to or from a text file. Every write path asks for
 * confirmation first and stops with a warning when its SerialNumberEditor gives no serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.ServiceModel;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Holds the EditorVM and binds its commands to the private read and write routines. The
    /// constructor ends with a read, so the view opens already filled from the hardware.
    /// </summary>
    class Editor
    {
        public EditorVM VM { get; } = new EditorVM();

        private readonly IUHTSSetup uhtsSetup;
        private readonly ISpectrographCalibration uhtsCalibration;

        /// <summary>
        /// Its VM is placed into the defaults view model during a read, so serial number edits made
        /// in the view are what writeDefaultsWithProgress reads back.
        /// </summary>
        private readonly SerialNumberEditor serialNumberEditor = new SerialNumberEditor();

        public Editor(IUHTSSetup aUHTSSetup, ISpectrographCalibration aCalibrationProxy)
        {
            this.uhtsSetup = aUHTSSetup;
            this.uhtsCalibration = aCalibrationProxy;

            VM.ReadAllCommand = new ActionCommand(() => readAllAskUser());
            VM.WriteAllCommand = new ActionCommand(() => writeAll());
            // The write-selected command is enabled only while a grating is selected, and it
            // writes that exact view model.
            VM.WriteSelectedGratingCommand = new ActionCommand(() => writeSelectedGratingWithProgress(VM.SelectedGrating), () => VM.SelectedGrating != null);
            VM.WriteDefaultsCommand = new ActionCommand(() => writeDefaultsWithProgress());

            VM.StoreEEPROMContentsToFile = new ActionCommand(eepromContentsToFile);
            VM.LoadEEPROMContentsFromFile = new ActionCommand(fillEEPROMFromFile);

            // The first read runs without the confirmation that the Read All command shows.
            readAll();
        }

        /// <summary>
        /// Asks for confirmation first, because a read replaces every edited value in Defaults and
        /// Gratings with the hardware's values.
        /// </summary>
        private void readAllAskUser()
        {
            if (DialogHelper.ShowOKCancel("Read all?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            readAll();
        }

        /// <summary>
        /// Under a progress display, fetches the defaults, the grating records and the spectrograph
        /// description, then replaces the whole defaults and grating view models rather than
        /// updating them field by field.
        /// </summary>
        private void readAll()
        {
            ProgressHelper.Show("Reading EEPROM", async () =>
            {
                UHTSDefaults defaults = await uhtsSetup.GetUHTSDefaults();

                // Slots 0 through 5 are requested by fixed index on every read.
                UHTSGratingEEPROMData[] gratings = await uhtsSetup.GetGratingEEPROMDatas(new List<int> { 0, 1, 2, 3, 4, 5 });

                SpectrographTypeDescription typeDescription = await uhtsSetup.GetSpectrographDescription();
                // The harmonic-drive capability controls both the encoder fields in the defaults
                // and the rotation correction field in each grating view model.
                bool isHarmonicDrive = typeDescription.Capabilities.Contains(SpectrographCapabilities.HasHarmonicDrive);

                // The serial number is set before defaultsToVM runs. defaultsToVM hands over this
                // editor's VM object rather than a copy of the number.
                serialNumberEditor.SetSerialNumber(defaults.SerialNumber);
                VM.Defaults = defaultsToVM(defaults, serialNumberEditor.VM, defaults.RotationEncoderInfo_OrNULL);
                VM.Gratings = gratings.Select(x => eepromDataToVM(x, isHarmonicDrive)).ToList();
                // FirstOrNull leaves the selection null when no records come back, which keeps the
                // write-selected command disabled.
                VM.SelectedGrating = VM.Gratings.FirstOrNull();
                // This is set after defaultsToVM, which leaves the flag false. vmToDefaults
                // attaches encoder info only while the flag is true.
                VM.Defaults.ShowRotationEncoderParams = isHarmonicDrive;
            });
        }

        /// <summary>
        /// Checks for duplicate indices before asking for confirmation. The gratings are written
        /// only after the defaults step reports success.
        /// </summary>
        private void writeAll()
        {
            if (!checkSameIndexShowWarning())
                return;

            if (DialogHelper.ShowOKCancel("Write defaults and all gratings?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            bool writeDefaultsSucceeded = writeDefaultsWithProgress();

            // writeDefaultsWithProgress returns false only when no serial number is set, so that
            // is the one case that skips the grating write.
            if (writeDefaultsSucceeded == false)
                return;

            // Every grating view model is converted and sent, including those marked as not used.
            // The use flag travels inside each record.
            List<UHTSGratingEEPROMData> gratings = VM.Gratings.Select(x => vmToEEPROMData(x)).ToList();
            writeGratingListWithProgress(gratings);
        }

        /// <summary>
        /// Returns false after a warning when no serial number is available. Otherwise it converts
        /// the defaults view model, writes it under a progress display and returns true.
        /// </summary>
        private bool writeDefaultsWithProgress()
        {
            var serial = serialNumberEditor.GetSerialNumber();
            if (serial == null)
            {
                DialogHelper.ShowWarning("Can't write to EEPROM. Serial Number not set.");
                return false;
            }


            var defaults = vmToDefaults(VM.Defaults, serial.Value);

            ProgressHelper.Show("Writing EEPROM Defaults", async () =>
            {
                // The confirm flag is false here. Setup's guided write passes true to the same
                // call.
                const bool confirmUsingUHTSDefaults = false;
                await uhtsSetup.WriteUHTSDefaults(defaults, confirmUsingUHTSDefaults);
            });

            return true;
        }

        /// <summary>
        /// Copies the stored defaults into a new view model. Gamma is shown in degrees while the
        /// defaults hold radians, so 0.5236 rad appears as about 30°. Delta, focal length and
        /// startup wavelength are copied unconverted. When the encoder info is null, the encoder
        /// fields keep their initial values.
        /// </summary>
        private static EditorDefaultsVM defaultsToVM(UHTSDefaults aDefaults, SerialNumberEditorVM aSerialNumberEditorVM, HarmonicDriveEncoderInfo rotationEncoderData)
        {
            EditorDefaultsVM res = new EditorDefaultsVM();

            res.HardwareID.ValueSilent = aDefaults.HardwareID;
            res.SerialNumber = aSerialNumberEditorVM;
            res.FocalLength.ValueSilent = aDefaults.FocalLength;
            res.GammaDegrees.ValueSilent = (float)AngleConverter.RadToDegree(aDefaults.GammaRad);
            res.Delta.ValueSilent = aDefaults.DeltaRad;
            res.StartupWavelength.ValueSilent = aDefaults.StartupWavelength;

            if (rotationEncoderData != null)
            {
                // The encoder bit count and resolution are narrowed to int to fit the IntParameter
                // fields, and getEncoderInfosFromVM casts them back to uint.
                res.RotationEncoderBitLength.ValueSilent = (int)rotationEncoderData.EncoderBits;
                res.RotationEncoderResolution.ValueSilent = (int)rotationEncoderData.EncoderResolution_nm;
            }

            return res;
        }

        /// <summary>
        /// Reverses defaultsToVM: gamma goes from degrees back to radians, so 30° becomes about
        /// 0.5236 rad. The serial number comes from the caller, not from the view model.
        /// </summary>
        private static UHTSDefaults vmToDefaults(EditorDefaultsVM aDefaultsVM, int aSerialNumber)
        {
            HarmonicDriveEncoderInfo encoderInfo = getEncoderInfosFromVM(aDefaultsVM);

            float gammaRad = (float)AngleConverter.DegreeToRad(aDefaultsVM.GammaDegrees.Value);
            return new UHTSDefaults(aDefaultsVM.HardwareID.Value, aSerialNumber, aDefaultsVM.FocalLength.Value, gammaRad, aDefaultsVM.Delta.Value, aDefaultsVM.StartupWavelength.Value, encoderInfo);
        }

        /// <summary>
        /// Returns null while the encoder fields are hidden, so defaults for a spectrograph without
        /// a harmonic drive carry no encoder info.
        /// </summary>
        private static HarmonicDriveEncoderInfo getEncoderInfosFromVM(EditorDefaultsVM aDefaultsVM)
        {
            if (!aDefaultsVM.ShowRotationEncoderParams)
                return null;

            return new HarmonicDriveEncoderInfo((uint)aDefaultsVM.RotationEncoderBitLength.Value, (uint)aDefaultsVM.RotationEncoderResolution.Value);
        }

        /// <summary>
        /// Groups the gratings by their edited index and blocks the write if any index occurs more
        /// than once. For indices 0, 1, 1 the group for 1 holds two entries, so the method warns
        /// and returns false.
        /// </summary>
        private bool checkSameIndexShowWarning()
        {
            var grouped = VM.Gratings.GroupBy(x => x.GratingIndex.Value).ToList();

            if (grouped.Any(x => x.Count() > 1))
            {
                //gratings with same index deliberately allowed but it should not happen
                DialogHelper.ShowWarning("Multiple gratings use the same grating index.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks indices across the whole list, not only the selected grating, then writes a list
        /// holding just the selected record.
        /// </summary>
        private void writeSelectedGratingWithProgress(EditorGratingVM aVM)
        {
            if (!checkSameIndexShowWarning())
                return;

            if (DialogHelper.ShowOKCancel("Write selected grating?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            UHTSGratingEEPROMData resVM = vmToEEPROMData(aVM);
            List<UHTSGratingEEPROMData> grating = new List<UHTSGratingEEPROMData>() { resVM };
            writeGratingListWithProgress(grating);
        }

        /// <summary>
        /// Sends the whole list in one WriteGratingsList call. Each record carries its own grating
        /// index.
        /// </summary>
        private void writeGratingListWithProgress(List<UHTSGratingEEPROMData> aGratingList)
        {
            ProgressHelper.Show("Writing Grating(s) to EEPROM", async () =>
            {
                await uhtsSetup.WriteGratingsList(aGratingList);
            });
        }

        /// <summary>
        /// Builds a grating view model from a stored record. Gamma is converted from radians to
        /// degrees and grooves are narrowed to float. Every other value is copied as stored. The
        /// record's index goes to the constructor, which also uses it in the caption.
        /// </summary>
        private static EditorGratingVM eepromDataToVM(UHTSGratingEEPROMData aGrating, bool showRotationCorrectionParameter)
        {
            EditorGratingVM res = new EditorGratingVM(aGrating.GratingIndex0Based);
            res.UseGrating.ValueSilent = aGrating.UseGrating;
            res.GroovesPerMM.ValueSilent = (float)aGrating.GroovesPerMM;
            res.BlazeWavelength.ValueSilent = aGrating.BlazeWavelength;
            res.Offset_AngleRad.ValueSilent = aGrating.Offset_AngleRad;
            res.GammaDegrees.ValueSilent = (float)AngleConverter.RadToDegree(aGrating.GammaRad);
            res.SineAmplitude_1stOrder.ValueSilent = aGrating.SineAmplitude_1stOrder;
            res.SinePhase_1stOrder.ValueSilent = aGrating.SinePhase_1stOrder;
            res.Delta.ValueSilent = aGrating.Delta;
            res.FocalLength.ValueSilent = aGrating.FocalLength;
            // The correction factor is copied whatever this flag says; the flag only controls
            // whether the field is shown.
            res.ShowRotationCorrectionParameter = showRotationCorrectionParameter;
            res.HDRotationCorrection.ValueSilent = aGrating.HarmonicDriveCorrectionFactor;

            return res;
        }

        /// <summary>
        /// Gamma goes from degrees to radians, then through AdjustValueFromGamma, and
        /// SafeDoubleToFloat narrows the result to float. The index written is the edited
        /// GratingIndex, not the one originally read.
        /// </summary>
        private static UHTSGratingEEPROMData vmToEEPROMData(EditorGratingVM aVM)
        {
            var gamma = MathBasics.SafeDoubleToFloat(UHTSGratingEEPROMData.AdjustValueFromGamma(AngleConverter.DegreeToRad(aVM.GammaDegrees.Value)));
            return new UHTSGratingEEPROMData(aVM.GratingIndex.Value, aVM.UseGrating.Value, aVM.GroovesPerMM.Value, aVM.BlazeWavelength.Value,
                 aVM.Offset_AngleRad.Value, gamma,
                 aVM.SineAmplitude_1stOrder.Value, aVM.SinePhase_1stOrder.Value,
                 aVM.Delta.Value, aVM.FocalLength.Value,
                 aVM.HDRotationCorrection.Value);
        }

        /// <summary>
        /// Reads the full EEPROM contents under a progress display. It then passes them to the
        /// stream writer together with a file-picker callback and two callbacks that report success
        /// or failure in dialogs.
        /// </summary>
        private void eepromContentsToFile()
        {
            var eepromContents = ProgressHelper.Show("Reading EEPROM contents from UHTS Hardware", () => UHTSEEPROMContentsToStream.ReadEEPROMContentsFromUHTS(uhtsSetup));

            UHTSEEPROMContentsToStream.StoreEEPROMContentsToStream(eepromContents, AskForFileForEEPROMContent,
                () => DialogHelper.ShowInformation("Successfully wrote EEPROM contents to file"),
                aError => DialogHelper.ShowWarning("Could not write EEPROM contents to file", "ElvoTra Warning", aError));
        }

        /// <summary>
        /// A null result from reading the chosen file stops with an information message before
        /// anything is written. Otherwise the contents are written through both the setup and
        /// calibration proxies.
        /// </summary>
        private void fillEEPROMFromFile()
        {
            var eepromContents = UHTSEEPROMContentsToStream.ReadEEPROMContentsFromStream(AskForEEPROMContentFile);
            if (eepromContents == null)
            {
                DialogHelper.ShowInformation("Could not load EEPROM contents from file");
                return;
            }

            ProgressHelper.Show("Writing EEPROM contents to UHTS Hardware", async () =>
            {
                await UHTSEEPROMContentsToStream.WriteEEPROMContentsToUHTS(eepromContents, uhtsSetup, uhtsCalibration);
            });
            DialogHelper.ShowInformation("Successfully updated UHTS EEPROM contents from file");
        }

        /// <summary>
        /// Suggests a file on the desktop and forces a .txt extension, so "backup.json" becomes
        /// "backup.txt". FileMode.Create overwrites an existing file. A cancelled dialog, or an
        /// expected file error after its warning, returns null.
        /// </summary>
        private static System.IO.Stream AskForFileForEEPROMContent()
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Choose a File for the EEPROM content", "JSON EEPROM Files|*.txt", desktopDir, "uhts eeprom contents.txt");
            if (fileName == null)
                return null;

            try
            {
                fileName = System.IO.Path.ChangeExtension(fileName, ".txt");
                return new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (Exception e)
            {
                return ShowWarningOnExpectedFileExceptionOrThrow(e);
            }
        }

        /// <summary>
        /// Turns the listed argument, I/O, security and access exceptions into a warning and a null
        /// stream. Any other exception is rethrown to the caller.
        /// </summary>
        private static System.IO.Stream ShowWarningOnExpectedFileExceptionOrThrow(Exception e)
        {
            bool handled = new[] { e is ArgumentNullException, e is ArgumentException, e is NotSupportedException, e is System.IO.FileNotFoundException, e is System.IO.IOException, e is System.Security.SecurityException, e is UnauthorizedAccessException }.Any(x => x);
            if (handled)
            {
                DialogHelper.ShowWarning("Could not store EEPROM contents to file.", "ElvoTra Warning", e.ToString());
                return null;
            }

            throw e;
        }

        /// <summary>
        /// Opens the chosen file read-only. A cancelled dialog or an expected file error returns
        /// null, and in this case no dialog is shown.
        /// </summary>
        private static System.IO.Stream AskForEEPROMContentFile()
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Choose a EEPROM content File", "JSON EEPROM Files|*.txt", desktopDir);
            if (fileName == null)
                return null;

            try
            {
                return new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }
            catch (Exception e)
            {
                return ReturnNullOnExpectedFileExceptionOrThrow(e);
            }
        }

        /// <summary>
        /// Handles the same exception set as ShowWarningOnExpectedFileExceptionOrThrow, but returns
        /// null without a warning.
        /// </summary>
        private static System.IO.Stream ReturnNullOnExpectedFileExceptionOrThrow(Exception e)
        {
            bool handled = new[] { e is ArgumentNullException, e is ArgumentException, e is NotSupportedException, e is System.IO.FileNotFoundException, e is System.IO.IOException, e is System.Security.SecurityException, e is UnauthorizedAccessException }.Any(x => x);
            if (handled)
                return null;

            throw e;
        }
    }

    /// <summary>
    /// Bound state of the editor. Each setter raises PropChanged only when the reference changes,
    /// so assigning the same list object again does not notify the view.
    /// </summary>
    public class EditorVM : VMBase
    {
        /// <summary>
        /// Starts with an empty list so bindings have something to show before the first read
        /// assigns the real list.
        /// </summary>
        private IEnumerable<EditorGratingVM> gratings = new List<EditorGratingVM>();
        public IEnumerable<EditorGratingVM> Gratings
        {
            get { return gratings; }
            set { if (gratings != value) { gratings = value; PropChanged("Gratings"); } }
        }

        private EditorGratingVM selectedGrating = null;
        public EditorGratingVM SelectedGrating
        {
            get { return selectedGrating; }
            set { if (selectedGrating != value) { selectedGrating = value; PropChanged("SelectedGrating"); } }
        }

        public ActionCommand WriteAllCommand { get; set; }
        public ActionCommand ReadAllCommand { get; set; }

        public ActionCommand WriteSelectedGratingCommand { get; set; }

        public ActionCommand WriteDefaultsCommand { get; set; }

        private EditorDefaultsVM defaults = new EditorDefaultsVM();
        public EditorDefaultsVM Defaults
        {
            get { return defaults; }
            set { if (defaults != value) { defaults = value; PropChanged("Defaults"); } }
        }

        public ActionCommand StoreEEPROMContentsToFile { get; set; }
        public ActionCommand LoadEEPROMContentsFromFile { get; set; }
    }

    /// <summary>
    /// Fills the editor with two sample gratings, gives the first one grooves and a blaze
    /// wavelength, and selects it. No proxy or read is involved.
    /// </summary>
    class DummyEditorVM : EditorVM
    {
        public DummyEditorVM()
        {
            Gratings = new List<EditorGratingVM>()
            {
                new EditorGratingVM(0),
                new EditorGratingVM(1)
            };

            Gratings.First().GroovesPerMM.ValueSilent = 1200;
            Gratings.First().BlazeWavelength.ValueSilent = 500f;

            SelectedGrating = Gratings.First();
            Defaults = new EditorDefaultsVM();
        }
    }

    /// <summary>
    /// Editable defaults. Gamma is held in degrees here, while the stored defaults use radians. The
    /// encoder fields are written only while ShowRotationEncoderParams is true.
    /// </summary>
    public class EditorDefaultsVM : VMBase
    {
        public EnumParameter<UHTSHardwareIdForEEPROM> HardwareID { get; } = new EnumParameter<UHTSHardwareIdForEEPROM>("Hardware ID");
        public SerialNumberEditorVM SerialNumber { get; set; }
        public FloatParameter FocalLength { get; } = new FloatParameter("Focal Length [mm]");
        public FloatParameter GammaDegrees { get; } = new FloatParameter("Gamma [°]");
        public FloatParameter Delta { get; } = new FloatParameter("Delta");
        public FloatParameter StartupWavelength { get; } = new FloatParameter("Startup Wavelength [nm]");

        private bool showRotationEncoderParams;
        public bool ShowRotationEncoderParams
        {
            get { return showRotationEncoderParams; }
            set { if (showRotationEncoderParams != value) { showRotationEncoderParams = value; PropChanged(nameof(ShowRotationEncoderParams)); } }
        }

        public IntParameter RotationEncoderBitLength { get; } = new IntParameter("Encoder Bit Length");
        public IntParameter RotationEncoderResolution { get; } = new IntParameter("Encoder Resolution [nm]");
    }

    /// <summary>
    /// One grating record in editable form. Its caption is rebuilt from the index, use flag,
    /// grooves and blaze wavelength.
    /// </summary>
    public class EditorGratingVM : VMBase
    {
        public IntParameter GratingIndex { get; } = new IntParameter("Grating Index (0 Based)", 0, 9, 0);
        public BoolParameter UseGrating { get; } = new BoolParameter("Use Grating");
        public FloatParameter GroovesPerMM { get; } = new FloatParameter("Grooves [g/mm]");
        public FloatParameter BlazeWavelength { get; } = new FloatParameter("Blaze Wavelength [nm]");
        public FloatParameter Offset_AngleRad { get; } = new FloatParameter("Offset Angle [rad]");
        public FloatParameter GammaDegrees { get; } = new FloatParameter("Gamma [°]");
        public FloatParameter Delta { get; } = new FloatParameter("Delta");
        public FloatParameter SineAmplitude_1stOrder { get; } = new FloatParameter("Sine Corr. Amp 1st [rad]");
        public FloatParameter SinePhase_1stOrder { get; } = new FloatParameter("Sine Corr. Phase 1st [rad]");
        public FloatParameter FocalLength { get; } = new FloatParameter("Focal Length [mm]");
        public FloatParameter HDRotationCorrection { get; } = new FloatParameter("Rotation Correction Factor");

        public EditorGratingVM(int aGratingIndex0Based)
        {
            GratingIndex.ValueSilent = aGratingIndex0Based;

            // The caption handlers also fire on ValueSilent sets, so the caption follows the
            // silent fills done by eepromDataToVM.
            GroovesPerMM.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            BlazeWavelength.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            UseGrating.OnParameterChangedAlsoIfSilent += _ => { updateCaption(); };

            // Each preset stores its angle in radians, for example 120° becomes about 2.0944 rad.
            // The presets assign through Value rather than ValueSilent.
            Offset0Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(0); });

            Offset120Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(120); });

            Offset180Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(180); });

            Offset240Command = new ActionCommand(() => { Offset_AngleRad.Value = (float)AngleConverter.DegreeToRad(240); });

            // Builds the first caption directly, because the index is set before the handlers are
            // attached and nothing changes afterwards during construction.
            updateCaption();
        }

        /// <summary>
        /// For index 2, not used, 1200 g/mm and blaze 500, the caption is "2 - NOT USED - 1200
        /// g/mm, BLZ = 500.00". The blaze is formatted invariantly with two decimals, while grooves
        /// use the current culture's default float format.
        /// </summary>
        private void updateCaption()
        {
            string notUsed = "";
            if (UseGrating.Value == false)
                notUsed = "NOT USED - ";

            Caption = GratingIndex.Value.ToString() + " - " + notUsed + GroovesPerMM.Value.ToString() + " g/mm, BLZ = " + BlazeWavelength.Value.ToStringInvariant("F2");
        }

        private string caption = "";
        public string Caption
        {
            get { return caption; }
            set { if (caption != value) { caption = value; PropChanged(nameof(Caption)); } }
        }

        public bool ShowRotationCorrectionParameter { get; set; }

        public ActionCommand Offset0Command { get; }

        public ActionCommand Offset120Command { get; }

        public ActionCommand Offset180Command { get; }

        public ActionCommand Offset240Command { get; }
    }
}

// Use no normal namespace to avoid conflict with old CCD_EEPROM_Setup
namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    /// <summary>
    /// Drives the guided configuration. The constructor loads the grating and spectrograph
    /// catalogs, asks the hardware whether it has a harmonic drive, fills the choice lists,
    /// attaches change handlers and commands, applies the defaults for the initial selection, and
    /// creates an Editor with the same proxies.
    /// </summary>
    public class Setup
    {
        public SetupVM VM { get; } = new SetupVM();

        readonly IUHTSSetup UHTSSetupProxy;
        readonly ISpectrographCalibration CalibrationProxy;
        /// <summary>
        /// The complete grating catalog, built once. Each spectrograph's valid list is picked from
        /// it by grating ID.
        /// </summary>
        readonly IEnumerable<GratingVM> allGratingVMs;
        readonly SerialNumberEditor serialNumberEditor = new SerialNumberEditor();

        public Setup(IUHTSSetup aUHTSSetup, ISpectrographCalibration calibrationProxy)
        {
            CalibrationProxy = calibrationProxy;
            UHTSSetupProxy = aUHTSSetup;
            
            IEnumerable<SetupGrating> setupGratings = GratingListParser.LoadFromFileOrEmptyShowWarning();
            // ToList fixes the GratingVM instances, so every later lookup by ID returns the same
            // objects that the choice lists hold.
            allGratingVMs = setupGratings.Select(x => new GratingVM(x.DisplayName, x)).ToList();

            var spectrometerVMs = UHTSSetupInfoParser.LoadFromFileOrEmptyShowWarning().Select(x => new SpectrographVM(x.DisplayName, x)).ToList();
            // The not-configured entry is placed first and ValueIndex 0 selects it, so the initial
            // spectrograph value has null SpectrographInfo.
            spectrometerVMs.Insert(0, spectrometerVMNotConfigured);

            // Waits for the description call under a progress display. Its harmonic-drive
            // capability decides whether the encoder type is defaulted and written.
            bool hasRotationEncoder =
                ProgressHelper
                    .Show("Connecting", aUHTSSetup.GetSpectrographDescription)
                    .Capabilities.Contains(SpectrographCapabilities.HasHarmonicDrive);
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

            // Run once here, because the initial selection was made before the handlers were
            // attached.
            updateValidGratingsAndSetDefault();
            updateGrating3VisibilityAndCheckStartupGrating();

            // Editor reads the EEPROM in its constructor, so constructing Setup also performs that
            // read.
            var editor = new Editor(aUHTSSetup, CalibrationProxy);
            VM.EditorVM = editor.VM;
            VM.SerialNumber = serialNumberEditor.VM;
        }

        /// <summary>
        /// The three lists get their new possible values before the defaults are assigned, and the
        /// defaults are looked up among those same valid entries. The encoder type default is
        /// applied last.
        /// </summary>
        void updateValidGratingsAndSetDefault()
        {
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

        /// <summary>
        /// Acts only when a spectrograph is configured and encoder support is shown. Hardware type
        /// IDs 4 and 9 get the 5 nm resolution type and every other ID gets the 50 nm type. With
        /// the not-configured entry, the current encoder choice is left as it is.
        /// </summary>
        void setRotationEncoderDefaultForSpectrometer(UHTSSetupInfo spectrographInfo)
        {
            if (spectrographInfo != null && VM.ShowRotationEncoder)
            {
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

        /// <summary>
        /// All three slots share the same list of options.
        /// </summary>
        void setValidGratingsInVM(IEnumerable<GratingVM> aValidGratingVMs)
        {
            VM.Grating1.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
            VM.Grating2.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
            VM.Grating3.SetPossibleValues(aValidGratingVMs, x => x.DisplayName);
        }

        /// <summary>
        /// Starts with the not-configured entry. For a configured spectrograph it then appends that
        /// spectrograph's valid gratings in the order of ValidGratingIDs.
        /// </summary>
        static IEnumerable<GratingVM> getValidGratingVMsForSpectrometer(IEnumerable<GratingVM> aAllGratingVMs, UHTSSetupInfo aSpectrometerInfo)
        {
            var validGratings = new List<GratingVM>() { notConfiguredGratingVM };
            if (aSpectrometerInfo != null)
            {
                var validGratingsForCurrentSpectrometer = getGratingsByIDsKeepOrderShowWarningIfNecessary(aAllGratingVMs, aSpectrometerInfo.ValidGratingIDs);
                validGratings.AddRange(validGratingsForCurrentSpectrometer);
            }
            return validGratings;
        }

        /// <summary>
        /// For each ID, finds the matching catalog entry and keeps the order of the ID list. An
        /// unknown ID shows a warning and is skipped, so the result can be shorter than the ID
        /// list. Entries with a null grating are never matched.
        /// </summary>
        private static IEnumerable<GratingVM> getGratingsByIDsKeepOrderShowWarningIfNecessary(IEnumerable<GratingVM> aAllGratings, IEnumerable<string> aGratingIDsToFind)
        {
            var foundGratings = new List<GratingVM>();
            foreach (var aGratingIDToFind in aGratingIDsToFind)
            {
                var foundGrating = aAllGratings.SingleOrNull(x => x.Grating != null && x.Grating.GratingID == aGratingIDToFind);
                if (foundGrating == null)
                {
                    DialogHelper.ShowWarning("Grating \"" + aGratingIDToFind + "\" is unknown or the default not in list of valid gratings");
                }
                else
                {
                    foundGratings.Add(foundGrating);
                }
            }
            return foundGratings;
        }

        /// <summary>
        /// Looks up default IDs only among the valid gratings, so a default that is missing from
        /// ValidGratingIDs triggers the warning. With no spectrograph info the list is empty, which
        /// leaves all three slots not configured.
        /// </summary>
        static List<GratingVM> getDefaultGratingVMsForSpectrometer(IEnumerable<GratingVM> aGratingVMsForCurrent, UHTSSetupInfo aSpectrometerInfo)
        {
            var defaultGratingVMs = new List<GratingVM>();
            if (aSpectrometerInfo != null)
            {
                defaultGratingVMs = getGratingsByIDsKeepOrderShowWarningIfNecessary(aGratingVMsForCurrent, aSpectrometerInfo.DefaultGratingIDs).ToList();
            }
            return defaultGratingVMs;
        }

        /// <summary>
        /// Only switches whether the third slot is shown. The current third selection is not
        /// changed.
        /// </summary>
        void updateGrating3VisibilityAndCheckStartupGrating()
        {
            bool isThreeGratingTurret = VM.TurretType.Value == GratingTurretType.ThreeGratingTurret;
            VM.Grating3Visible = isThreeGratingTurret;
        }

        /// <summary>
        /// Drops not-configured slots, keeps only the first two remaining entries for a two-grating
        /// turret, sorts by grooves per mm in ascending order and reassigns the slots. For example,
        /// 1800, none, 600 on a three-grating turret becomes 600, 1800, not configured.
        /// </summary>
        void sortGratings()
        {
            if (VM.Grating1.Value == null || VM.Grating2.Value == null || VM.Grating3.Value == null)
            {
                return; // Ignore. Other parameters are invalid but this is checked later.
            }
            var gratingList = new List<GratingVM> { VM.Grating1.Value, VM.Grating2.Value, VM.Grating3.Value }.Where(x => x.Grating != null).ToList();
            if (!VM.Grating3Visible)
            {
                gratingList = gratingList.Take(2).ToList();// Cutt off third Grating for 2 Grating Turret
            }
            var sortedGratings = gratingList.OrderBy(x => x.Grating.GroovesPerMM).ToList();
            setCurrentGratingSelectionOrdered(sortedGratings);
        }

        /// <summary>
        /// Assigns up to three entries to slots 1 to 3 in list order and fills the missing slots
        /// with the not-configured entry. Entries after the third are ignored.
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

        /// <summary>
        /// Returns null when encoder support is not shown or the selected type is not listed.
        /// Otherwise it returns the predefined encoder info for the selected type.
        /// </summary>
        HarmonicDriveEncoderInfo getRotationEncoderData()
        {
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

        /// <summary>
        /// Shared placeholders whose null SpectrographInfo and null Grating mark the not-configured
        /// choice in every list.
        /// </summary>
        static readonly SpectrographVM spectrometerVMNotConfigured = new SpectrographVM("Not Configured", null);
        static readonly GratingVM notConfiguredGratingVM = new GratingVM("Not Configured", null);

        /// <summary>
        /// After confirmation, gathers the spectrograph info, turret type, the three slot gratings
        /// and the serial number into UHTSSetupData. It validates that data and writes it under a
        /// progress display. A validation failure shows a warning, and an unexpected null selection
        /// throws.
        /// </summary>
        void write()
        {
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
            if (VM.Grating1.Value == null || VM.Grating2.Value == null || VM.Grating3.Value == null)
            {
                throw new Exception("VM.Grating 1 2 or 3.Value == null");
            }
            var setupInfoForSpectrograph = VM.Spectrographs.Value.SpectrographInfo;
            var turretType = VM.TurretType.Value;
            // Not-configured slots contribute null here. The grating list built from the validated
            // data later skips them.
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
                // Validation runs before any hardware call, so a validation exception leaves the
                // EEPROM unchanged.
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
        
        /// <summary>
        /// Writes the defaults with the confirm flag set to true, then the grating list, then asks
        /// the calibration service to update the grating calibrations. A service fault stops the
        /// remaining steps and is shown as a warning instead of propagating.
        /// </summary>
        static async Task writeValidatedDataToHardware(ValidatedUHTSSetupData setupData, IUHTSSetup uhtsSetupProxy, ISpectrographCalibration calibrationProxy)
        {
            try
            {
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
        /// Equality and the hash code both depend only on GratingID, so two entries with the same
        /// ID but different names or values count as equal.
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

    /// <summary>
    /// Bound state for Setup. The turret type starts as a three-grating turret, and
    /// ShowRotationEncoder is set once by Setup without a change notification.
    /// </summary>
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
    /// Sample data with one spectrograph entry and two grating choices whose gratings are null. No
    /// proxy is involved.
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

    /// <summary>
    /// Pairs a display name with spectrograph setup info. Null info marks the not-configured entry
    /// that Setup checks for.
    /// </summary>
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
    /// <summary>
    /// The inputs collected by Setup before validation. GratingsWithNulls keeps one entry per slot,
    /// with null for a not-configured slot.
    /// </summary>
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

    /// <summary>
    /// Turns checked setup data into EEPROM records. The defaults take the hardware type, focal
    /// length, gamma and delta converted from degrees to radians, the startup wavelength, the
    /// serial number and the encoder info. Missing setup info throws ArgumentException.
    /// </summary>
    public class ValidatedUHTSSetupData
    {
        public readonly UHTSDefaults ValidatedDefaults;
        public readonly List<UHTSGratingEEPROMData> ValidatedGratings;

        public ValidatedUHTSSetupData(UHTSSetupData validatedSetupData)
        {
            if (validatedSetupData.SetupInfo == null)
            {
                throw new ArgumentException();
            }
            // The ID number is cast directly to the EEPROM enum, so a number without a named
            // member is kept as its raw value.
            var hardwareType = (UHTSHardwareIdForEEPROM)validatedSetupData.SetupInfo.HardwareTypeIDNumber;
            float focalLength = validatedSetupData.SetupInfo.FocalLengthMM;
            float deltaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.DeltaDegrees);
            float gammaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.GammaDegrees);
            float startupWavelength = validatedSetupData.SetupInfo.StartupWavelength;
            ValidatedDefaults = new UHTSDefaults(hardwareType, validatedSetupData.SerialNumber, focalLength, gammaRad, deltaRad, startupWavelength, validatedSetupData.RotationEncoderInfo );

            ValidatedGratings = MakeGratingListFromValidatedData(validatedSetupData);
        }

        /// <summary>
        /// Null slots are removed before Select numbers the gratings, so indices run consecutively
        /// from 0. Slots A, null, B give A index 0 and B index 1, and B gets the offset for
        /// position 1. Every record gets the same delta, focal length and gamma-derived adjust
        /// value from the setup info.
        /// </summary>
        List<UHTSGratingEEPROMData> MakeGratingListFromValidatedData(UHTSSetupData validatedSetupData)
        {
            if (validatedSetupData.SetupInfo == null)
            {
                throw new ArgumentException();
            }
            float focalLength = validatedSetupData.SetupInfo.FocalLengthMM;
            double gammaRad = AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.GammaDegrees);
            float deltaRad = (float)AngleConverter.DegreeToRad(validatedSetupData.SetupInfo.DeltaDegrees);
            var gratingList = validatedSetupData.GratingsWithNulls.Where(g => g != null).Select((g, i) =>
            {
                // Computed inside the loop but depends only on gamma, so each record gets the same
                // value.
                double adjustValue = UHTSGratingEEPROMData.AdjustValueFromGamma(gammaRad);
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
            // Offsets are in radians. Index 0 is 0. Index 1 is π on a two-grating turret or 2π/3
            // (about 2.0944) on a three-grating turret. Index 2 is 4π/3 (about 4.1888) and exists
            // only on a three-grating turret. Any other combination throws, including a third
            // grating on a two-grating turret.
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
